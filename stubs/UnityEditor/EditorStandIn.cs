// What the Unity Editor itself does for editor tooling, for the example host and the tests to drive:
// opening a project (runs the [InitializeOnLoad] classes), the editor tick (delayCall, update, and continuations of
// async editor code on the main thread, as Unity's synchronization context does), the answers to dialogs, and a
// player build: it writes the player's output skeleton (Xcode project, Gradle project, Windows player) and runs the
// build callbacks (IPostGenerateGradleAndroidProject, [PostProcessBuild]) in their callback order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace UnityEditor
{
    public static class EditorStandIn
    {
        /// <summary>Answers for the next dialogs (true = the OK button); an empty queue answers OK.</summary>
        public static readonly Queue<bool> DialogAnswers = new Queue<bool>();

        public static IReadOnlyList<EditorWindow> OpenWindows => EditorWindow.open;

        static readonly MainThreadContext context = new MainThreadContext();
        static bool hooked;

        /// <summary>Opens the project as the Editor does at start: current folder = project, [InitializeOnLoad] static constructors run, one tick.</summary>
        public static void Open(string projectFolder)
        {
            StandInHost.ProjectFolder = Path.GetFullPath(projectFolder);
            Directory.SetCurrentDirectory(StandInHost.ProjectFolder);
            if (!hooked)
            {
                hooked = true;
                StandInHost.Stepped += Tick;
            }
            foreach (var type in Types().Where(t => t.GetCustomAttribute<InitializeOnLoadAttribute>() != null))
                Invoke(() => RuntimeHelpers.RunClassConstructor(type.TypeHandle));
            Tick();
        }

        /// <summary>One editor tick: queued continuations, then delayCall (once), then update.</summary>
        public static void Tick()
        {
            context.Run();
            var calls = EditorApplication.delayCall;
            EditorApplication.delayCall = null;
            if (calls != null)
                foreach (EditorApplication.CallbackFunction call in calls.GetInvocationList()) Invoke(() => call());
            var update = EditorApplication.update;
            if (update != null)
                foreach (EditorApplication.CallbackFunction call in update.GetInvocationList()) Invoke(() => call());
            context.Run();
        }

        /// <summary>
        /// Builds the player for the target into the output path (the .exe path for Windows, a folder otherwise),
        /// switching the active target first as the Editor does, then runs the build callbacks.
        /// </summary>
        public static void Build(BuildTarget target, string outputPath)
        {
            EditorUserBuildSettings.SwitchActiveBuildTarget(BuildPipeline.GetBuildTargetGroup(target), target);
            var output = Path.GetFullPath(outputPath);
            Debug.Log($"[Editor] build {target} -> {output}");
            if (target == BuildTarget.Android)
            {
                var unityLibrary = BuildPipeline.WriteGradleProject(output);
                foreach (var callback in Callbacks<Android.IPostGenerateGradleAndroidProject>())
                    Invoke(() => callback.OnPostGenerateGradleAndroidProject(unityLibrary));
            }
            else if (target == BuildTarget.iOS) BuildPipeline.WriteXcodeProject(output);
            else BuildPipeline.WritePlayer(output);

            var methods = Types().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<Callbacks.PostProcessBuildAttribute>()))
                .Where(p => p.attribute != null).OrderBy(p => p.attribute.callbackOrder);
            foreach (var (method, _) in methods)
                Invoke(method, null, new object[] { target, output });
        }

        // The types of the editor assemblies (those built against UnityEditor), where the Editor looks for its hooks.
        internal static IEnumerable<Type> Types() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "UnityEditor")).SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            });

        /// <summary>One instance of each class implementing T, in callback order.</summary>
        internal static IEnumerable<T> Callbacks<T>() where T : Build.IOrderedCallback =>
            Types().Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => (T)Activator.CreateInstance(t, true)).OrderBy(c => c.callbackOrder).ToList();

        // The Editor logs what an editor callback throws and goes on. Async editor code started here resumes in a later tick.
        internal static void Invoke(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { action(); }
            catch (TypeInitializationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        internal static void Invoke(MethodInfo method, object target, object[] args) =>
            Invoke(() =>
            {
                try { method.Invoke(target, args); }
                catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            });

        internal static void Message(object target, string name)
        {
            for (var t = target.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                Invoke(method, target, null);
                return;
            }
        }

        // Continuations of async editor code run on the main thread during the tick; what they throw is logged.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public void Run()
            {
                while (true)
                {
                    (SendOrPostCallback callback, object state) item;
                    lock (queue)
                    {
                        if (queue.Count == 0) return;
                        item = queue.Dequeue();
                    }
                    Invoke(() => item.callback(item.state));
                }
            }
        }
    }
}
