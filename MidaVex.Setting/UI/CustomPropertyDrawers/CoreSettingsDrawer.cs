/*
 * Draws the core settings in the inspector as a foldout of fields, and checks appId, appSecret and
 * appVersion whenever they change. Each of those three fields has its own help box. A value change
 * callback shows that box as a warning when the text is empty and as an error when the text fails
 * the field's regex, and hides it otherwise. Changing appVersion also writes the value into
 * PlayerSettings.bundleVersion, and choosing the Sandbox or Local server type forces the log level
 * to Debug. FindSerializedProperties runs first, because every field and callback below uses the
 * properties it caches.
 */
using System.Text.RegularExpressions;
using static MidaVex.Core.Unity.Configuration;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI.CustomPropertyDrawers
{
    [CustomPropertyDrawer(typeof(CoreSettings))]
    internal class CoreSettingsDrawer : PropertyDrawer
    {
        // appId - 숫자만
        private Regex vdAppId = new Regex(@"^[0-9]+$");
        // appSecret - 영대소문자 + 숫자 + underbar
        private Regex vdAppSecret = new Regex(@"^[a-zA-Z0-9_]+$");
        // appVersion - 숫자 + 점
        private Regex vdAppVersion = new Regex(@"^[0-9\.]+$");

        /// <summary>
        /// These are cached by FindSerializedProperties on each CreatePropertyGUI call. The server
        /// type callback reads propertyLogLevel from here rather than from its event.
        /// </summary>
        SerializedProperty propertyAppId;
        SerializedProperty propertyAppSecret;
        SerializedProperty propertyAppVersion;
        SerializedProperty propertyMarket;
        SerializedProperty propertyAndroidMarket;
        SerializedProperty propertyIOSMarket;
        SerializedProperty propertyWindowsMarket;
        SerializedProperty propertyServerType;
        SerializedProperty propertyLogLevel;
        SerializedProperty propertyTheme;

        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            FindSerializedProperties(property);

            var container = new Foldout()
            {
                text = property.displayName,
                viewDataKey = property.displayName + "_View"
            };

            // appId - 숫자만
            var appIdViewer = new PropertyField(propertyAppId);
            // The help box is created empty and is shown or hidden only by the callback below.
            var appIdHelpBox = new HelpBox();
            appIdViewer.RegisterValueChangeCallback(evt =>
            {
                // The regex pairs + with ^ and $, so it requires at least one character. The empty
                // check runs first to give a warning instead of an error: "" warns, "12a" errors,
                // and "123" hides the box.
                string val = evt.changedProperty.stringValue;
                if (string.IsNullOrEmpty(val))
                {
                    appIdHelpBox.style.display = DisplayStyle.Flex;
                    appIdHelpBox.messageType = HelpBoxMessageType.Warning;
                    appIdHelpBox.text = "Missing Value";
                }
                else if (!vdAppId.IsMatch(val))
                {
                    appIdHelpBox.style.display = DisplayStyle.Flex;
                    appIdHelpBox.messageType = HelpBoxMessageType.Error;
                    appIdHelpBox.text = "Invalid Value";
                }
                else
                {
                    appIdHelpBox.style.display = DisplayStyle.None;
                }
            });

            // appSecret - 영대소문자 + 숫자 + underbar
            var appSecretViewer = new PropertyField(propertyAppSecret);
            var appSecretHelpBox = new HelpBox();
            appSecretViewer.RegisterValueChangeCallback(evt =>
            {
                // The same three cases apply with the appSecret pattern: "" warns, "key-01" errors
                // on the dash, and "key_01" hides the box.
                string val = evt.changedProperty.stringValue;
                if (string.IsNullOrEmpty(val))
                {
                    appSecretHelpBox.style.display = DisplayStyle.Flex;
                    appSecretHelpBox.messageType = HelpBoxMessageType.Warning;
                    appSecretHelpBox.text = "Missing Value";
                }
                else if (!vdAppSecret.IsMatch(val))
                {
                    appSecretHelpBox.style.display = DisplayStyle.Flex;
                    appSecretHelpBox.messageType = HelpBoxMessageType.Error;
                    appSecretHelpBox.text = "Invalid Value";
                }
                else
                {
                    appSecretHelpBox.style.display = DisplayStyle.None;
                }
            });

            // appVersion - 숫자 + 점
            var appVersionViewer = new PropertyField(propertyAppVersion){label = $"{propertyAppVersion.displayName}*", tooltip = "PlayerSettings.bundleVersion"};
            var appVersionHelpBox = new HelpBox();
            // The value is copied to PlayerSettings.bundleVersion before validation, so an empty
            // value or one such as "1.0a" is still written there, and the help box only reports
            // the problem. The asterisked label and the tooltip point to this write.
            appVersionViewer.RegisterValueChangeCallback(evt =>
            {
                // Setting bundleVersion - Android, iOS version 연동
                PlayerSettings.bundleVersion = evt.changedProperty.stringValue;

                string val = evt.changedProperty.stringValue;
                if (string.IsNullOrEmpty(val))
                {
                    appVersionHelpBox.style.display = DisplayStyle.Flex;
                    appVersionHelpBox.messageType = HelpBoxMessageType.Warning;
                    appVersionHelpBox.text = "Missing Value";
                }
                else if (!vdAppVersion.IsMatch(val))
                {
                    // The pattern accepts any run of digits and dots, so "1.2.3" passes and "1.2b"
                    // shows the error.
                    appVersionHelpBox.style.display = DisplayStyle.Flex;
                    appVersionHelpBox.messageType = HelpBoxMessageType.Error;
                    appVersionHelpBox.text = "Invalid Value";
                }
                else
                {
                    appVersionHelpBox.style.display = DisplayStyle.None;
                }
            });

            #region Track in source code about Markets
            // The viewDataKey is a constant, so every CoreSettings drawn with this drawer shares
            // one open or closed state for Markets.
            var markets = new Foldout()
            {
                text = "Markets",
                viewDataKey = "Markets_View",
            };
            var marketViewer = new PropertyField(propertyMarket);
            // market and iOSMarket are shown read-only, and only the Android and Windows market
            // fields stay editable.
            marketViewer.SetEnabled(false);

            var androidMarketViewer = new PropertyField(propertyAndroidMarket) { label = "Android" };

            var iOSMarketViewer = new PropertyField(propertyIOSMarket) { label = "IOS" };
            iOSMarketViewer.SetEnabled(false);

            var windowsMarketViewer = new PropertyField(propertyWindowsMarket) { label = "Windows" };
            #endregion

            var serverTypeViewer = new PropertyField(propertyServerType);
            var logLevelViewer = new PropertyField(propertyLogLevel);
            serverTypeViewer.RegisterValueChangeCallback(evt =>
            {
                // The cast treats enumValueIndex, which is a declaration position, as a ServerType
                // value. The two agree only while the enum's members keep default numbering in
                // declaration order, and the LogLevel cast below relies on the same rule.
                var serverType = (ServerType)evt.changedProperty.enumValueIndex;
                if (serverType == ServerType.Sandbox || serverType == ServerType.Local)
                {
                    // Other server types leave the log level as it is, so switching back from
                    // Sandbox does not undo the Debug setting.
                    propertyLogLevel.enumValueIndex = (int)LogLevel.Debug;
                    // This writes the forced value to the target object straight away instead of
                    // waiting for the inspector's own apply.
                    propertyLogLevel.serializedObject.ApplyModifiedProperties();
                }
            });

            var themeViewer = new PropertyField(propertyTheme);

            // Each help box is added right after its field so its message appears directly beneath
            // that field.
            container.Add(appIdViewer);
            container.Add(appIdHelpBox);

            container.Add(appSecretViewer);
            container.Add(appSecretHelpBox);
            
            container.Add(appVersionViewer);
            container.Add(appVersionHelpBox);

            #region Track in source code about Markets
            markets.Add(marketViewer);
            markets.Add(androidMarketViewer);
            markets.Add(iOSMarketViewer);
            markets.Add(windowsMarketViewer);
            #endregion

            container.Add(markets);
            container.Add(serverTypeViewer);
            container.Add(logLevelViewer);
            container.Add(themeViewer);

            return container;
        }

        private void FindSerializedProperties(SerializedProperty property)
        {
            propertyAppId = property.FindPropertyRelative("appId");
            propertyAppSecret = property.FindPropertyRelative("appSecret");
            propertyAppVersion = property.FindPropertyRelative("appVersion");
            propertyMarket = property.FindPropertyRelative("market");
            propertyAndroidMarket = property.FindPropertyRelative("androidMarket");
            propertyIOSMarket = property.FindPropertyRelative("iOSMarket");
            propertyWindowsMarket = property.FindPropertyRelative("windowsMarket");
            propertyServerType = property.FindPropertyRelative("serverType");
            propertyLogLevel = property.FindPropertyRelative("logLevel");
            // FindPropertyRelative returns null for any name that does not match a serialized
            // field of CoreSettings.
            propertyTheme = property.FindPropertyRelative("theme");
        }
    }
}
