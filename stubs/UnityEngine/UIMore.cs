// Stand-in for the members the older generation's screens use besides IMGUI: UnityEngine.UI.Text.fontSize,
// UnityEngine.UI.InputField (the legacy input field) and UnityEngine.Debug.Break (pauses the Editor; here it only logs).
namespace UnityEngine
{
    public static partial class Debug
    {
        public static void Break() => Log("[Debug.Break]");
    }
}

namespace UnityEngine.UI
{
    public partial class Text
    {
        public int fontSize { get; set; } = 14;
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
