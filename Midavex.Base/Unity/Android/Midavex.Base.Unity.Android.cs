/*
 * Wraps Unity's Android Java interop types, loading them by name from the UnityEngine assembly
 * through reflection. The static helpers attach or detach the current thread to the JNI and record
 * that in a per-thread flag. Each instance holds an AndroidJavaClass created from a Java class
 * name and forwards GetStatic and CallStatic to it, choosing the generic overload when a result
 * type is wanted.
 */
using System;
using System.Reflection;
using System.Linq;

namespace Midavex.Base.Unity.Android {

	public class DynamicAndroidJavaClass {
		private Object instance;
		private Type type;

        /// <summary>
        /// ThreadStatic gives each thread its own copy, so the flag only reflects whether the
        /// calling thread went through AttachThread or DetachThread.
        /// </summary>
        [ThreadStatic]
        public static bool isJNISafeThread = false;

        public static int AttachThread()
        {
            Type type = GetAndroidJNIObjectType();
            isJNISafeThread = true;
            // The reflected static method is invoked with no target, and its boxed int result is
            // unboxed by the cast.
            return (int)type.GetMethod("AttachCurrentThread").Invoke(null, null);
        }

        public static int DetachThread()
        {
            Type type = GetAndroidJNIObjectType();
            isJNISafeThread = false;
            return (int)type.GetMethod("DetachCurrentThread").Invoke(null, null);
        }

        public static Type GetAndroidJavaObjectType()
        {
            // Type.GetType returns null when UnityEngine is not loaded, so callers then fail on
            // their first reflective call.
            return Type.GetType("UnityEngine.AndroidJavaObject, UnityEngine");
        }

        public static Type GetAndroidJNIObjectType()
        {
            return Type.GetType("UnityEngine.AndroidJNI, UnityEngine");
        }

		public DynamicAndroidJavaClass(string name) {
			this.type = Type.GetType("UnityEngine.AndroidJavaClass, UnityEngine");

			try
			{
				// The Java class name is passed as the single constructor argument.
				this.instance = Activator.CreateInstance(type, new object[]{name});
				if(this.instance == null)
				{
					throw new InvalidOperationException("Failed to create AndroidJavaClass object.");
				}
			}
			catch (System.Exception e) {
				KGDebug.Exception (e);
				throw;
			}
		}

		public T GetStatic<T> (string name) {
			return (T)GetStatic(name,typeof(T));
		}

		public Object GetStatic(string name, Type type) {

			// GetStatic is generic on the Unity side, so it is closed over the requested type
			// before being invoked.
			var getStatic = this.type.GetMethod("GetStatic").MakeGenericMethod(type);
			return getStatic.Invoke(this.instance, new Object[]{name});
		}

		public T CallStatic<T>(string name, params object[] args) {
			return (T)this.CallStatic(name,typeof(T),args);
		}
		
		public void CallStatic(string name, params object[] args) {
			this.CallStatic(name, typeof(void), args);
		}
		
		public object CallStatic(string name, Type _type, params object[] args) {
			// For a void call this picks the non-generic CallStatic(name, args). Otherwise it
			// picks the two-parameter overload with one generic argument and closes it over _type.
			// First throws if neither shape exists.
			var method = this.type.GetMethods ().Where (m => m.Name == "CallStatic").Select (m => new {
				Method = m,
				Params = m.GetParameters (),
				Args = m.GetGenericArguments ()
			})
				.Where (x => _type == typeof(void) ? x.Params.Length == 2 && x.Args.Length == 0 : x.Params.Length == 2 && x.Args.Length == 1)
					.Select (x => _type == typeof(void) ? x.Method : x.Method.MakeGenericMethod (_type)).First ();

			// The args array is passed as one element so that it binds to the params object[]
			// parameter.
			return method.Invoke (this.instance, new object[]{ name, args });
		}
	}
}
