// Stand-in for the members of the Unity engine that the older public SDK (Midavex.SDK) names: the DisallowMultipleComponent
// attribute (not enforced), Object.FindObjectsOfType(Type) over the live scene, and Random.value.
using System;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    public partial class Object
    {
        public static Object[] FindObjectsOfType(Type type) =>
            GameObject.All.Where(g => !g.destroyed && !g.asset).SelectMany(g => g.components).Where(type.IsInstanceOfType).Cast<Object>().ToArray();
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>A number in [0, 1].</summary>
        public static float value
        {
            get { lock (random) return (float)random.NextDouble(); }
        }
    }
}
