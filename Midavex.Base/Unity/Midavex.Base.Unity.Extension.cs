/*
 * Carries a single value from a producer thread to a consumer thread. Acquire waits in 50 ms
 * slices and flushes the main-thread queue between slices, so a main-thread caller waiting on work
 * it queued itself can still make progress. A static counter tracks waits across all futures.
 */
using System.Threading;
using UnityEngine;

namespace Midavex.Base.Unity
{
	public sealed class KGFuture<T>
	{	
		private object m = new object();
        private T storage;
		private bool hasValue = false;

        private static int stress = 0;
        private static readonly object stressLock = new object();
        private static int stressThreshold = 20;

		public void Produce(T value)
		{
			KGDebug.Verbose("Future<"+typeof(T).Name+">::Produce : "+value);
			
			// A second Produce on the same future throws.
			if (hasValue) throw new System.InvalidOperationException("already has a value");

			lock (m)
			{
				storage = value;

				hasValue = true;

                // Each waiting Acquire adds one to the counter and each Produce takes one away;
                // the counter never goes below zero.
                lock (stressLock) { if (stress > 0) stress--; }

				Monitor.Pulse(m);
			}
		}
		
		public T Acquire()
		{
			KGDebug.Verbose("Future<"+typeof(T).Name+">::BeginAcquire - s : "+stress);
			
			if (stress >= stressThreshold) KGDebug.Error("Future::Stress over 20 - something went wrong. (current : "+ stress + ")");

			if (!hasValue)
			{
				lock (m)
				{
					lock (stressLock) { stress++; }
					while (!hasValue)
					{
						// Wakes on the Pulse from Produce or after 50 ms, whichever comes first.
						Monitor.Wait(m, 50);
						KGAsyncManager.instance.FlushQueuedActions();
					}
				}
			}
			
			KGDebug.Verbose("Future<"+typeof(T).Name+">::EndAcquire");
			
			return storage;
		}
	}
}
