// Stand-in for UnityEngine.MonoBehaviour.StopCoroutine(string) and StopAllCoroutines, which the older generation (Midavex.Base.Unity, Midavex.Impl.Unity) calls.
using System.Linq;

namespace UnityEngine
{
    public partial class MonoBehaviour
    {
        /// <summary>Stops this behaviour's coroutines that run the named iterator method.</summary>
        public void StopCoroutine(string methodName)
        {
            foreach (var c in coroutines.Where(c => c.Runs(methodName)).ToList()) StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToList()) StopCoroutine(c);
        }
    }

    public sealed partial class Coroutine
    {
        // The iterator a coroutine started with is the bottom of its stack; C# names its class "<Method>d__N".
        internal bool Runs(string methodName) =>
            stack.Count > 0 && stack.Last().GetType().Name.StartsWith("<" + methodName + ">");
    }
}
