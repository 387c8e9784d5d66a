/*
 * Supplies the inspector UI for IDPFacebookSettings. When the editor asks for the property's GUI,
 * the drawer looks up four child properties by their serialized field names and adds one default
 * PropertyField for each, in that order, to a plain container.
 */
using static MidaVex.Core.Unity.Configuration;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(IDPFacebookSettings))]
    internal class IDPFacebookSettingsDrawer : PropertyDrawer
    {
        /// <summary>
        /// These are reassigned on every CreatePropertyGUI call, so they always point into the
        /// property drawn most recently.
        /// </summary>
        SerializedProperty propertyAppId;
        SerializedProperty propertyAppTitle;
        SerializedProperty propertyClientToken;
        SerializedProperty propertyPermissions;
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);
            var container = new VisualElement();

            var propertyFieldId = new PropertyField(propertyAppId);
            var propertyFieldTitle = new PropertyField(propertyAppTitle);
            var propertyFieldClientToken = new PropertyField(propertyClientToken);
            var propertyFieldPermissions = new PropertyField(propertyPermissions);

            container.Add(propertyFieldId);
            container.Add(propertyFieldTitle);
            container.Add(propertyFieldClientToken);
            container.Add(propertyFieldPermissions);

            return container;
        }

        /// <summary>
        /// Each string must match a serialized field name of IDPFacebookSettings exactly, because
        /// FindPropertyRelative returns null for a name that matches no field.
        /// </summary>
        private void FindSerializedProperties(SerializedProperty property)
        {
            propertyAppId = property.FindPropertyRelative("appId");
            propertyAppTitle = property.FindPropertyRelative("appTitle");
            propertyClientToken = property.FindPropertyRelative("clientToken");
            propertyPermissions = property.FindPropertyRelative("permissions");
        }
    }
}
