// Stand-in for the Firebase Unity SDK: the dependency check answers Available, the default app is a plain object,
// and Crashlytics calls are written to the console.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

    public enum LogLevel { Verbose, Debug, Info, Warning, Error, Assert }

    public sealed class FirebaseApp
    {
        static FirebaseApp defaultInstance;
        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        public static FirebaseApp DefaultInstance => defaultInstance ?? (defaultInstance = new FirebaseApp());

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message) => Console.WriteLine($"[Crashlytics] log: {message}");
        public static void SetCustomKey(string key, string value) => Console.WriteLine($"[Crashlytics] key: {key}={value}");
        public static void SetUserId(string identifier) => Console.WriteLine($"[Crashlytics] userId: {identifier}");
    }
}
