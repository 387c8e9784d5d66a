/*
 * Small helpers of the SDK: work off the main thread with its result back on it, a lock as a call, and base64 text.
 */
using System;
using System.Text;
using Midavex.Base;
using Midavex.Base.Unity;

namespace Midavex.SDK.Internal
{
    public static class Async
    {
        public static void RunAsync(Action work)
        {
            KGAsyncManager.instance.RunAsync(() =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                }
            });
        }

        /// <summary>Runs work on a worker thread and hands its result to callback on the main thread.</summary>
        public static void RunAsync(Func<KGResult> work, Action<KGResult> callback)
        {
            KGAsyncManager.instance.RunAsync(() =>
            {
                KGResult result;
                try
                {
                    result = work();
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new KGResult(KGResultCode.ClientException, e.Message);
                }
                KGAsyncManager.instance.QueueOnMainThread(() => { if (callback != null) callback(result); });
            });
        }
    }

    public static class KGLockGuard
    {
        public static void Lock(object o, Action a)
        {
            lock (o)
            {
                a();
            }
        }
    }

    public static class KGBase64
    {
        /// <summary>The UTF-8 text of a base64 string.</summary>
        public static string FromBase64(string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }
    }
}
