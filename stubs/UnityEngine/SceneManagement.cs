// Stand-in for UnityEngine.SceneManagement: the one scene of the stand-in, whose root objects the example host reads.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() =>
            GameObject.All.Where(g => g.transform.parent == null && !g.asset && !g.destroyed).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
