using System;

namespace MidaVex.Editor.Core.Util
{
    /// <summary>One instance of T, made on first use (thread-safe).</summary>
    internal class LazySingleton<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance => instance.Value;
    }
}
