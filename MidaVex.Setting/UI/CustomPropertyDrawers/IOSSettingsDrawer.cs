/*
 * Draws IOSSettings in a collapsible Foldout and warns when the ADID usage popup is on but the
 * permissions list has no entry for IOSSupport.keyNSUserTrackingUsageDescription. The warning box
 * sits between the popup toggle and the permissions list. The toggle's value-change callback scans
 * the serialized permissions array and then shows or hides the box.
 */
using System.Linq;
using static MidaVex.Core.Unity.Configuration;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(IOSSettings))]
    internal class IOSSettingsDrawer : PropertyDrawer
    {
        SerializedProperty propertyUseObnenixMultiAppLogin;
        SerializedProperty propertyShowAdidUsagePopup;
        SerializedProperty propertyPermissions;
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);
            // viewDataKey lets the editor remember whether the foldout is open or closed between
            // redraws, keyed by the property's display name.
            var container = new Foldout() { text = property.displayName, viewDataKey = property.displayName + "_View" };

            var propertyFieldObnenixMultiAppLogin = new PropertyField(propertyUseObnenixMultiAppLogin) { label = "Obnenix MultiApp Login" };

            var adidHelpBox = new HelpBox($"Missing {IOS.IOSSupport.keyNSUserTrackingUsageDescription}", HelpBoxMessageType.Warning);
            // Makes the warning text selectable, so the missing key name can be copied.
            adidHelpBox.Q<Label>().selection.isSelectable = true;
            
            var propertyFieldShowAdidUsagePopop = new PropertyField(propertyShowAdidUsagePopup);
            propertyFieldShowAdidUsagePopop.RegisterValueChangeCallback((evt) =>
            {
                // Each array element is read through boxedValue and cast to
                // IOSSettings.RuntimePermission. The comparison is ordinal, so a key that differs
                // only in letter case does not count as a match.
                var hasTrackingUsageDescription = Enumerable
                    .Range(0, propertyPermissions.arraySize)
                    .Select(i => (IOSSettings.RuntimePermission)propertyPermissions.GetArrayElementAtIndex(i).boxedValue)
                    .Any((permission) =>
                    {
                        return string.Equals(permission.permissionString, IOS.IOSSupport.keyNSUserTrackingUsageDescription, System.StringComparison.Ordinal);
                    });

                // The warning is shown only when the popup is enabled and no matching entry
                // exists. This check runs only when the toggle changes, so editing the permissions
                // list by itself does not refresh the warning.
                adidHelpBox.style.display = evt.changedProperty.boolValue ? (!hasTrackingUsageDescription ? DisplayStyle.Flex : DisplayStyle.None) : DisplayStyle.None;
            });
            
            var propertyFieldPermissions = new PropertyField(propertyPermissions) { label = "Usage Descriptions" };
            
            container.Add(propertyFieldObnenixMultiAppLogin);
            container.Add(propertyFieldShowAdidUsagePopop);
            container.Add(adidHelpBox);
            container.Add(propertyFieldPermissions);

            return container;
        }

        private void FindSerializedProperties(SerializedProperty property)
        {
            propertyUseObnenixMultiAppLogin = property.FindPropertyRelative("useObnenixMultiAppLogin");
            propertyShowAdidUsagePopup = property.FindPropertyRelative("showAdidUsagePopup");
            propertyPermissions = property.FindPropertyRelative("permissions");
        }
    }
}
