/*
 * Shows the installed Windows SDK version as read-only text and offers one action button chosen
 * from that version: remove, update or download. The version is read from WindowsSupport into the
 * serialized property when the GUI is built and again after a removal. The field's value-change
 * callback then picks which button is visible and sets its label. Removing deletes the SDK folder,
 * while downloading and updating both open the download dialog.
 */
using System.IO;
using static MidaVex.Core.Unity.Configuration;
using MidaVex.Setting.Windows;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(WindowsSettings))]
    internal class WindowsSettingsDrawer : PropertyDrawer
    {
        SerializedProperty propertyInstalledVersion;
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);
            var container = new Foldout() { text = property.displayName, viewDataKey = property.displayName + "_View" };

            var fieldInstalledVersion = new PropertyField(propertyInstalledVersion);
            // The version is read again on every redraw, so the field shows what is on disk and
            // not the last saved value.
            propertyInstalledVersion.stringValue = WindowsSupport.GetInstalledVersion();
            fieldInstalledVersion.SetEnabled(false);
            
            var removeWindowsSDKButton = new Button(() =>
            {
                if (Directory.Exists(WindowsSupport.SdkPath))
                {
                    // The recursive delete removes the whole SDK folder. The version is then read
                    // again and applied, so the field reflects what remains on disk.
                    Directory.Delete(WindowsSupport.SdkPath, true);
                }
                propertyInstalledVersion.stringValue = WindowsSupport.GetInstalledVersion();
                propertyInstalledVersion.serializedObject.ApplyModifiedProperties();
            });
            var downloadWindowsSDKButton = new Button(() =>
            {
                WindowsSdkDownloadWindow.OpenDialog();
            });
            
            
            fieldInstalledVersion.RegisterValueChangeCallback((evt) =>
            {
                var currentVersion = evt.changedProperty.stringValue;
                // A result below zero means the installed version is older than the target, so
                // Update is offered. Zero or above offers Remove. When TryCompareToTargetVersion
                // returns false, the version can't be compared and Download is offered instead.
                if (WindowsSupport.TryCompareToTargetVersion(currentVersion, out int result))
                {
                    if (result < 0)
                    {
                        removeWindowsSDKButton.style.display = DisplayStyle.None;
                        downloadWindowsSDKButton.style.display = DisplayStyle.Flex;
                        downloadWindowsSDKButton.text = "Update Windows SDK";
                    }
                    else
                    {
                        removeWindowsSDKButton.style.display = DisplayStyle.Flex;
                        downloadWindowsSDKButton.style.display = DisplayStyle.None;
                        removeWindowsSDKButton.text = "Remove Windows SDK";
                    }
                }
                else
                {
                    removeWindowsSDKButton.style.display = DisplayStyle.None;
                    downloadWindowsSDKButton.style.display = DisplayStyle.Flex;
                    downloadWindowsSDKButton.text = "Download Windows SDK";
                }
            });

            container.Add(fieldInstalledVersion);
            container.Add(removeWindowsSDKButton);
            container.Add(downloadWindowsSDKButton);

            return container;
        }

        private void FindSerializedProperties(SerializedProperty property)
        {
            propertyInstalledVersion = property.FindPropertyRelative("installedVersion");
        }
    }
}
