/*
 * Draws IDPSigninWithAppleSettings in the inspector as a container with one PropertyField bound to
 * its clientId child property, which is looked up by serialized name each time the GUI is created.
 */
using static MidaVex.Core.Unity.Configuration;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(IDPSigninWithAppleSettings))]
    internal class IDPSigninWithAppleSettingsDrawer : PropertyDrawer
    {
        SerializedProperty propertyClientId;
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);
            var container = new VisualElement();

            var propertyFieldClientId = new PropertyField(propertyClientId);
            
            container.Add(propertyFieldClientId);

            return container;
        }

        private void FindSerializedProperties(SerializedProperty property)
        {
            // The lookup is relative to the property being drawn, so the field binds to this
            // instance's clientId and not to any other.
            propertyClientId = property.FindPropertyRelative("clientId");
        }
    }
}
