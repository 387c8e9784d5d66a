/*
 * Builds the inspector UI for IDPGoogleSettings and keeps its URL scheme derived from the iOS
 * client ID. Every edit to the iOS client ID field rewrites the urlScheme property and applies it
 * at once. The scheme field itself is disabled, so that callback is the only way it changes. The
 * other fields are plain PropertyFields bound to child properties that are looked up by serialized
 * name.
 */
using static MidaVex.Core.Unity.Configuration;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(IDPGoogleSettings))]
    internal class IDPGoogleSettingsDrawer : PropertyDrawer
    {
        SerializedProperty propertyUrlScheme;
        SerializedProperty propertyClientId;
        SerializedProperty propertyWebappClientId;
        SerializedProperty propertyWebappClientSecret;
        SerializedProperty propertyPermissions;
        SerializedProperty propertyUsePGS;
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);
            var container = new VisualElement();

            var propertyFieldUsePGS = new PropertyField(propertyUsePGS) { label = "Use PGS/GPG (background login)" };

            var propertyFieldClientIdios = new PropertyField(propertyClientId) { label = "Client Id(iOS)" };
            // Example: the client ID "123-abc.apps.googleusercontent.com" is split at its first
            // dot, keeping "123-abc", which gives the scheme "com.googleusercontent.apps.123-abc".
            // An ID with no dot is used whole, and an empty ID leaves only the prefix with its
            // trailing dot.
            propertyFieldClientIdios.RegisterValueChangeCallback((evt) =>
            {
                var clientId = evt.changedProperty.stringValue;
                propertyUrlScheme.stringValue = "com.googleusercontent.apps." + clientId.Split('.')[0];
                // The derived scheme is written back right away, because this change comes from
                // code and not from the scheme's own field.
                propertyUrlScheme.serializedObject.ApplyModifiedProperties();
            });
            
            var propertyFieldUrlScheme = new PropertyField(propertyUrlScheme);
            propertyFieldUrlScheme.SetEnabled(false);
            
            var propertyFieldWebAppClientId = new PropertyField(propertyWebappClientId) { label = "Client Id(Web)" };
            var propertyFieldWebAppClientSecret = new PropertyField(propertyWebappClientSecret) { label = "Client Secret(Web)" };
            var propertyFieldPermissions = new PropertyField(propertyPermissions);

            container.Add(propertyFieldUsePGS);
            container.Add(propertyFieldClientIdios);
            container.Add(propertyFieldUrlScheme);
            container.Add(propertyFieldWebAppClientId);
            container.Add(propertyFieldWebAppClientSecret);
            container.Add(propertyFieldPermissions);

            return container;
        }

        private void FindSerializedProperties(SerializedProperty property)
        {
            propertyUsePGS = property.FindPropertyRelative("usePGS");
            propertyUrlScheme = property.FindPropertyRelative("urlScheme");
            propertyClientId = property.FindPropertyRelative("clientId");
            propertyWebappClientId = property.FindPropertyRelative("webappClientId");
            propertyWebappClientSecret = property.FindPropertyRelative("webappClientSecret");
            propertyPermissions = property.FindPropertyRelative("permissions");
        }
    }
}
