// Stand-in for the Unity player loop, coroutines and time. The host calls StandInHost.Step() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt = -1f;
        object waitingOn;
        internal bool done;

        internal Coroutine(IEnumerator routine) { stack.Push(routine); }

        internal void Step(float now)
        {
            if (done) return;
            if (waitingOn is Coroutine c && !c.done) return;
            if (waitingOn is AsyncOperation op && !op.isDone) return;
            if (resumeAt > now) return;
            waitingOn = null;
            resumeAt = -1f;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!moved) { stack.Pop(); continue; }
                var current = top.Current;
                switch (current)
                {
                    case WaitForSeconds w: resumeAt = now + w.seconds; return;
                    case Coroutine inner: if (!inner.done) { waitingOn = inner; return; } continue;
                    case AsyncOperation a: if (!a.isDone) { waitingOn = a; return; } continue;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return; // null, WaitForEndOfFrame and anything else: next frame
                }
            }
            done = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float realtimeSinceStartup => time;
    }

    /// <summary>What the Unity player does between frames; the example host and the tests drive it.</summary>
    public static class StandInHost
    {
        /// <summary>The Unity project folder (holds Assets/); the working folder unless set.</summary>
        public static string ProjectFolder { get; set; } = Directory.GetCurrentDirectory();
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxEditor;

        /// <summary>One frame: Start once, then Update, LateUpdate and OnGUI of every active behaviour, then coroutines.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.time += deltaTime;
            var behaviours = GameObject.All.ToList().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).ToList();
            foreach (var b in behaviours.Where(b => !b.started && b.isActiveAndEnabled))
            {
                b.started = true;
                b.SendEvent("Start");
            }
            foreach (var b in behaviours.Where(b => b.isActiveAndEnabled && b.started)) b.SendEvent("Update");
            foreach (var b in behaviours.Where(b => b.isActiveAndEnabled && b.started)) b.SendEvent("LateUpdate");
            foreach (var b in behaviours.Where(b => b.isActiveAndEnabled && b.started)) StandInGUI.Draw(b);
            foreach (var b in behaviours.Where(b => b.gameObject != null && b.gameObject.activeInHierarchy))
            {
                foreach (var c in b.coroutines.ToList()) c.Step(Time.time);
                b.coroutines.RemoveAll(c => c.done);
            }
            Stepped?.Invoke();
        }

        /// <summary>Raised at the end of every frame (the Editor stand-in runs its update and delayCall callbacks here).</summary>
        public static event Action Stepped;

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (var t = 0f; t < seconds; t += deltaTime) Step(deltaTime);
        }
    }
}
