/*
 * Draws IDPTwitterSettings in the inspector as three editable PropertyFields: consumer key,
 * consumer secret and URL scheme. Each is bound to a child property found by serialized name.
 * Unlike the Google drawer, this drawer takes the URL scheme as typed and does not derive it from
 * another field.
 */
using static MidaVex.Core.Unity.Configuration;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(IDPTwitterSettings))]
    internal class IDPTwitterSettingsDrawer : PropertyDrawer
    {
        SerializedProperty propertyConsumerKey;
        SerializedProperty propertyConsumerSecret;
        SerializedProperty propertyUrlScheme;
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);
            var container = new VisualElement();

            var propertyFieldConsumerKey = new PropertyField(propertyConsumerKey);
            var propertyFieldConsumerSecret = new PropertyField(propertyConsumerSecret);
            var propertyFieldUrlScheme = new PropertyField(propertyUrlScheme);

            container.Add(propertyFieldConsumerKey);
            container.Add(propertyFieldConsumerSecret);
            container.Add(propertyFieldUrlScheme);

            return container;
        }

        /// <summary>
        /// Each name must match its serialized field exactly, because FindPropertyRelative returns
        /// null for a name with no match.
        /// </summary>
        private void FindSerializedProperties(SerializedProperty property)
        {
            propertyConsumerKey = property.FindPropertyRelative("consumerKey");
            propertyConsumerSecret = property.FindPropertyRelative("consumerSecret");
            propertyUrlScheme = property.FindPropertyRelative("urlScheme");
        }
    }
}
