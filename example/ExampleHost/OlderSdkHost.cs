using System.Reflection;

namespace ExampleHost
{
    // The older generation (Midavex.SDK over Midavex.Impl and Midavex.Base) for the game's script: its assemblies are
    // loaded before the script's references are gathered (the host loads only MidaVex*.dll files by name).
    public partial class Globals
    {
        static readonly Assembly[] olderSdk =
        {
            typeof(Midavex.SDK.KGSession).Assembly, typeof(Midavex.Impl.NZResult).Assembly, typeof(Midavex.Base.KGDebug).Assembly,
        };
    }
}
