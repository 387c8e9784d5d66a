// Stand-in for the UIElements value fields that the Editor's property fields show (text, integer and enum fields), and
// the Editor stand-in's access to the element tree: it presses buttons as the user would (UnityEditor sees internals).
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEditor")]

namespace UnityEngine.UIElements
{
    public partial class TextField : BaseField<string>
    {
        public TextField() { SetValueWithoutNotify(""); }
        public TextField(string label) : this() { this.label = label; }
    }

    public partial class IntegerField : BaseField<int>
    {
        public IntegerField(string label) { this.label = label; }
    }

    public partial class EnumField : BaseField<Enum>
    {
        public EnumField(string label) { this.label = label; }
    }

    public partial class Button
    {
        /// <summary>What a click on the button does: its clicked handlers run.</summary>
        internal void Click() => clicked?.Invoke();
    }
}
