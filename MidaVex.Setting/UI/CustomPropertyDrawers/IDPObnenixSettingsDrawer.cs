/*
 * Draws IDPObnenixSettings in the inspector as a container that holds a single PropertyField for
 * its jsKey child property.
 */
using static MidaVex.Core.Unity.Configuration;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(IDPObnenixSettings))]
    internal class IDPObnenixSettingsDrawer : PropertyDrawer
    {
        SerializedProperty propertyJsKey;
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);
            var container = new VisualElement();

            var propertyFieldJsKey = new PropertyField(propertyJsKey);
            
            container.Add(propertyFieldJsKey);

            return container;
        }

        private void FindSerializedProperties(SerializedProperty property)
        {
            // "jsKey" must match the serialized field name exactly, because FindPropertyRelative
            // returns null for a name it can't find.
            propertyJsKey = property.FindPropertyRelative("jsKey");
        }
    }
}
