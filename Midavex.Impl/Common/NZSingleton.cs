namespace Midavex.Impl.Common
{
    /// <summary>
    /// 싱글톤 패턴을 돕는 클래스
    /// </summary>
    /// 
    /// @code
    /// 
    /// class Foo : NZSingleton<Foo>
    /// {
    ///     // class body...
    /// }
    /// 
    /// Foo unique_instance = NZSingleton<Foo>.Instance;
    /// 
    /// @endcode
    /// 
    public class NZSingleton<T> where T : class, new()
    {
        private class Nested
        {
            internal static readonly T instance = new T();
        }

        protected NZSingleton() { }
        
        /// <summary>
        /// singleton instance
        /// </summary>
        public static T Instance
        {
            get { return Nested.instance; }
        }
    }
}
