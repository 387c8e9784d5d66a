using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using UnityEngine;

namespace ExampleHost
{
    /// <summary>What a game's script can call besides the SDK.</summary>
    public partial class Globals
    {
        /// <summary>Runs the given seconds of frames, so that callbacks arrive before the next line.</summary>
        public void Wait(float seconds) => Program.RunFrames(seconds);
    }

    public static class Program
    {
        const float FrameTime = 1f / 60f;
        // The namespaces a game's script sees.
        static readonly string[] Imports =
        {
            "System", "System.Collections.Generic", "System.Linq", "UnityEngine",
            "MidaVex.API", "MidaVex.Internal", "UnityEditor", "MidaVex.Setting", "Midavex.SDK", "Midavex.Internal", "Midavex.SDK.Obnenix",
        };
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Kept across RunFrames calls, so frame pacing carries over from one call to the next
        /// instead of restarting.
        /// </summary>
        static double nextFrameAt;

        // ExampleHost [--project <folder>] [--platform <RuntimePlatform>] < script
        public static int Main(string[] args)
        {
            var project = Option(args, "--project") ?? Path.Combine("example", "GameProject");
            // A project folder that does not exist falls back to the current directory.
            StandInHost.ProjectFolder = Path.GetFullPath(Directory.Exists(project) ? project : ".");
            if (Option(args, "--platform") is string platform)
                StandInHost.Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), platform);
            Console.WriteLine($"[host] project {StandInHost.ProjectFolder}, platform {Application.platform}");

            // These assemblies must be loaded before GetAssemblies is read below, or scripts could
            // not reference them.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "MidaVex*.dll"))
                Assembly.LoadFrom(file);
            Globals.StartEditor();

            var options = ScriptOptions.Default
                .AddReferences(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.Location != ""))
                .AddImports(Imports);

            var lines = new BlockingCollection<string>();
            // Reading on its own background thread lets the main thread keep running frames while
            // no input has arrived, and does not keep the process alive.
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var globals = new Globals();
            ScriptState<object> state = null;
            while (!lines.IsCompleted)
            {
                // When no line arrives within 1 ms, RunFrames(0) steps exactly one frame, so
                // callbacks keep arriving while the host is idle.
                if (!lines.TryTake(out var line, 1))
                {
                    RunFrames(0);
                    continue;
                }
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("//")) continue;
                Console.WriteLine($"> {line}");
                try
                {
                    // Continuing the previous state keeps variables from earlier lines visible to
                    // later ones.
                    state = state == null
                        ? CSharpScript.RunAsync(line, options, globals, typeof(Globals)).GetAwaiter().GetResult()
                        : state.ContinueWithAsync(line, options).GetAwaiter().GetResult();
                    if (state.ReturnValue != null) Console.WriteLine($"=> {Show(state.ReturnValue)}");
                }
                catch (CompilationErrorException e)
                {
                    Console.WriteLine($"[host] {string.Join(Environment.NewLine, e.Diagnostics)}");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[host] {e.GetType().Name}: {e.Message}");
                }
            }
            // Runs half a second of frames after input ends, so callbacks that are still pending
            // can arrive.
            RunFrames(0.5f);
            return 0;
        }

        /// <summary>Runs frames in real time, about 60 a second, on the calling (main) thread.</summary>
        public static void RunFrames(float seconds)
        {
            var until = clock.Elapsed.TotalSeconds + seconds;
            // The do-while always steps at least once: 0 seconds gives one frame, and 0.25 seconds
            // gives about 15.
            do
            {
                var wait = nextFrameAt - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                StandInHost.Step(FrameTime);
                nextFrameAt = clock.Elapsed.TotalSeconds + FrameTime;
            } while (clock.Elapsed.TotalSeconds < until);
        }

        static string Show(object value) =>
            value is string s ? s
            : value is System.Collections.IEnumerable e ? "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]"
            : value.ToString();

        static string Option(string[] args, string name)
        {
            var i = Array.IndexOf(args, name);
            // Returns null when the option is absent or is the last argument.
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
    }
}
