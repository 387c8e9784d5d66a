using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidaVex.Tests
{
    // Points the Unity stand-in at the example's game project and runs frames as the host does.
    internal static class TestHost
    {
        public static readonly string Root = FindRoot();

        static TestHost()
        {
            StandInHost.ProjectFolder = Path.Combine(Root, "example", "GameProject");
        }

        public static void Frames(int count = 3)
        {
            for (var i = 0; i < count; i++) StandInHost.Step();
        }

        // Runs frames until the condition holds or the time is up.
        public static bool Until(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end)
            {
                StandInHost.Step();
                System.Threading.Thread.Sleep(5);
            }
            return condition();
        }

        static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MidaVex.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
