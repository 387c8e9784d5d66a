/*
 * Draws the UI Toolkit inspector for a Configuration asset and saves it either on demand or
 * automatically. CreateInspectorGUI first looks up SerializedProperty handles for the asset's
 * serialized members, then builds property fields grouped into update, core, app group, platform,
 * editor and identity-provider areas, plus a dependencies area shown only to SDK developers. While
 * the editor is enabled, DelayedSave runs on every editor update tick. When auto update is on, it
 * saves and applies the asset about one second after the asset is first seen dirty, and the Manual
 * Update button calls the same SaveAndApply path. A Test Configuration button sends the current
 * core settings to a server picked by server type and reports the result in a dialog or an inline
 * error box.
 */
using System;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Setting.UI;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;

namespace MidaVex.Setting
{
    [CustomEditor(typeof(Configuration))]
    internal sealed class ConfigurationEditor : UnityEditor.Editor
    {
        /// <summary>
        /// Handles into the serialized Configuration, assigned by FindSerializedProperties; they
        /// stay null until CreateInspectorGUI runs, which DelayedSave guards against.
        /// </summary>
        private SerializedProperty propertyCoreSettings;
        private SerializedProperty propertyAppGroupSettings;
        private SerializedProperty propertyAndroidSettings;
        private SerializedProperty propertyIOSSettings;
        private SerializedProperty propertyWindowsSettings;
        private SerializedProperty propertyEditorSettings;
        private SerializedProperty propertyIDPObnenixSettings;
        private SerializedProperty propertyIDPGoogleSettings;
        private SerializedProperty propertyIDPFacebookSettings;
        private SerializedProperty propertyIDPSigninWithAppleSettings;
        private SerializedProperty propertyIDPTwitterSettings;
        private SerializedProperty propertyAvailableOptions;
        private SerializedProperty propertyUseAutoUpdate;
        private SerializedProperty propertyUseObnenix;
        private SerializedProperty propertyUseGoogle;
        private SerializedProperty propertyUseFacebook;
        private SerializedProperty propertyUseSigninWithApple;
        private SerializedProperty propertyUseTwitter;
        private SerializedProperty propertyNativeSdkDependencies;
        
        /// <summary>
        /// Bit flags for the auto-save state machine, so the dirty state and the running one-second
        /// timer can be set and cleared independently.
        /// </summary>
        [Flags]
        private enum UpdateStatus
        {
            Clear = 0x00,
            Dirty = 0x01,
            SetTimer = 0x02
        }

        private static readonly string TAG = nameof(ConfigurationEditor);
            
        /// <summary>
        /// Editor time in seconds when the current save timer started; it is static, so one value
        /// is shared by every instance of this editor.
        /// </summary>
        private static double lastChanged = 0.0;
        /// <summary>
        /// Holds the flags for this editor instance, starting empty so that the first dirty tick
        /// starts a timer.
        /// </summary>
        private UpdateStatus updateStatus = UpdateStatus.Clear;
    
        /// <summary>
        /// The inspector tree built by InitializeEditor and returned to Unity from
        /// CreateInspectorGUI.
        /// </summary>
        public VisualElement Root { get; private set; }

        private void OnEnable()
        {
            // Hooking the editor update loop lets DelayedSave poll the dirty state each tick while
            // the inspector is open; OnDisable removes the same delegate so no callback outlives
            // the editor.
            EditorApplication.update += DelayedSave;
        }

        private void OnDisable()
        {
            EditorApplication.update -= DelayedSave;
        }

        /// <summary>
        /// Saves one second after the first change rather than after the last: later edits do not
        /// restart the timer because SetTimer is already set. For example, if the asset is first
        /// seen dirty at t=100.0, then a tick at t=101.05 exceeds 101.0, clears SetTimer and saves,
        /// even if editing continued in between.
        /// </summary>
        private void DelayedSave()
        {
            // The null check covers update ticks that arrive before CreateInspectorGUI has looked
            // up the properties.
            if (propertyUseAutoUpdate != null && propertyUseAutoUpdate.boolValue)
            {
                if (EditorUtility.IsDirty(target))
                {
                    updateStatus |= UpdateStatus.Dirty;
                    if (!updateStatus.HasFlag(UpdateStatus.SetTimer))
                    {
                        updateStatus |= UpdateStatus.SetTimer;
                        lastChanged = EditorApplication.timeSinceStartup;
                    }
                }
                else
                {
                    updateStatus &= ~UpdateStatus.Dirty;
                }

                // Once the timer has started, it fires even if the asset stops being dirty;
                // SaveAssetIfDirty then writes nothing, but the configuration is still applied.
                if (updateStatus.HasFlag(UpdateStatus.SetTimer) &&
                    (EditorApplication.timeSinceStartup > lastChanged + 1.0))
                {
                    updateStatus &= ~UpdateStatus.SetTimer;
                    SaveAndApply();
                }
            }
        }
        
        public override VisualElement CreateInspectorGUI()
        {
            // Property lookup must come first, because every PropertyField built in
            // InitializeEditor binds to these handles.
            FindSerializedProperties();
            InitializeEditor();
            return Root;
        }

        private void FindSerializedProperties()
        {
            propertyCoreSettings = serializedObject.FindProperty("core");
            propertyAppGroupSettings = serializedObject.FindProperty("appGroup");
            propertyAndroidSettings = serializedObject.FindProperty("android");
            propertyIOSSettings = serializedObject.FindProperty("iOS");
            propertyWindowsSettings = serializedObject.FindProperty("windows");
            propertyEditorSettings = serializedObject.FindProperty("editor");
            propertyIDPObnenixSettings = serializedObject.FindProperty("obnenix");
            propertyIDPGoogleSettings = serializedObject.FindProperty("google");
            propertyIDPFacebookSettings = serializedObject.FindProperty("facebook");
            propertyIDPSigninWithAppleSettings = serializedObject.FindProperty("signinWithApple");
            propertyIDPTwitterSettings = serializedObject.FindProperty("twitter");
            propertyAvailableOptions = serializedObject.FindProperty("options");
            // The use flags live inside the options member, so they are found relative to it
            // rather than from the root object.
            propertyUseAutoUpdate = propertyAvailableOptions.FindPropertyRelative("useAutoUpdate");
            propertyUseObnenix = propertyAvailableOptions.FindPropertyRelative("useObnenix");
            propertyUseGoogle = propertyAvailableOptions.FindPropertyRelative("useGoogle");
            propertyUseFacebook = propertyAvailableOptions.FindPropertyRelative("useFacebook");
            propertyUseSigninWithApple = propertyAvailableOptions.FindPropertyRelative("useSigninWithApple");
            propertyUseTwitter = propertyAvailableOptions.FindPropertyRelative("useTwitter");
            propertyNativeSdkDependencies = serializedObject.FindProperty("nativeSdkDependencies");
        }
        
        /// <summary>
        /// Creates every element first and assembles the tree afterwards, so callbacks can capture
        /// sibling elements such as the update button and the error box.
        /// </summary>
        private void InitializeEditor()
        {
            Root = new VisualElement();
            var title = new Label("MelvaVioDK Unity 4.0");
            var warning = new HelpBox("You cannot modify SDK settings while game is playing.", HelpBoxMessageType.Warning);
            var mainLayout = new VisualElement();

            // Update Area
            var updateArea = new Foldout { text = "Update", viewDataKey= "Update_View" };
            var autoUpdateField = new PropertyField(propertyUseAutoUpdate) { label = "Auto Update" };
            var updateButton = new Button(delegate
            {
                SaveAndApply();
            })
            {
                text = "Manual Update",
            };
            // Manual Update is disabled while auto update is on, because DelayedSave is already
            // saving in that mode.
            autoUpdateField.RegisterValueChangeCallback(delegate(SerializedPropertyChangeEvent evt)
            {
                var currentValue = evt.changedProperty.boolValue;
                if (currentValue)
                {
                    updateButton.SetEnabled(false);
                }
                else
                {
                    updateButton.SetEnabled(true);
                }
            });

            // Core Area
            var coreArea = new VisualElement();
            var coreSettingsField = new PropertyField(propertyCoreSettings); 
            // AppGroup Area
            var appGroupArea = new VisualElement();
            var appGroupSettingsField = new PropertyField(propertyAppGroupSettings);

            // Test Configuration
            var testConfigurationArea = new VisualElement();
            var errorBoxArea = new VisualElement();
            var testConfigurationButton = new Button(delegate
            {
                // Clearing first means only the result of the latest test stays visible.
                errorBoxArea.Clear();
                LoadInfodesk(errorBoxArea);
            })
            {
                text = "Test Configuration"
            };
                
            // Android Configuration Area
            var androidArea = new VisualElement();
            var androidSettingsField = new PropertyField(propertyAndroidSettings);
            
            // iOS Configuration Area
            var iOSArea = new VisualElement();
            var iOSSettingsField = new PropertyField(propertyIOSSettings);

            // Windows Configuration Area
            var windowsArea = new VisualElement();
            var windowsSettingsField = new PropertyField(propertyWindowsSettings);

            // Editor Configuration Area
            var editorArea = new VisualElement();
            var editorSettingsField = new PropertyField(propertyEditorSettings);
            
            // IDP Configuration Area
            var idpSettingsArea = new Foldout { text = "IDP Settings", viewDataKey = "IDP_Settings_View" };
            var obnenixSection = CreateIdpSeciton(propertyUseObnenix, propertyIDPObnenixSettings);
            var googleSection = CreateIdpSeciton(propertyUseGoogle, propertyIDPGoogleSettings);
            var facebookSection = CreateIdpSeciton(propertyUseFacebook, propertyIDPFacebookSettings);
            var signinWithAppleSection = CreateIdpSeciton(propertyUseSigninWithApple, propertyIDPSigninWithAppleSettings);
            var twitterSection = CreateIdpSeciton(propertyUseTwitter, propertyIDPTwitterSettings);

            // Developer Area
            var developerArea = new VisualElement();
            // The negative left margin pulls the bordered box out to the inspector edge, and the
            // field's +15 margin below indents its content back.
            developerArea.style.marginLeft = new StyleLength(-15.0f);
            developerArea.style.marginTop = new StyleLength(15.0f);
            developerArea.style.borderTopWidth = new StyleFloat(1.0f);
            developerArea.style.borderBottomWidth = new StyleFloat(1.0f);
            developerArea.style.borderLeftWidth = new StyleFloat(1.0f);
            developerArea.style.borderRightWidth = new StyleFloat(1.0f);
            developerArea.style.borderTopColor = new StyleColor(Color.black);
            developerArea.style.borderBottomColor = new StyleColor(Color.black);
            developerArea.style.borderLeftColor = new StyleColor(Color.black);
            developerArea.style.borderRightColor = new StyleColor(Color.black);
            var nativeSdkDependenciesField = new PropertyField(propertyNativeSdkDependencies);
            nativeSdkDependenciesField.style.marginLeft = new StyleLength(15.0f);

            // Add child directly
            Root.Add(title);
            // In play mode the whole layout is shown but disabled, and the warning explains why
            // nothing can be edited.
            if (Application.isPlaying)
            {
                Root.Add(warning);
                mainLayout.SetEnabled(false);   
            }
            Root.Add(mainLayout.AddChild(updateArea.AddChild(autoUpdateField).AddChild(updateButton))
                .AddChild(coreArea.AddChild(coreSettingsField))
                .AddChild(appGroupArea.AddChild(appGroupSettingsField))
                .AddChild(testConfigurationArea.AddChild(testConfigurationButton).AddChild(errorBoxArea))
                .AddChild(androidArea.AddChild(androidSettingsField))
                .AddChild(iOSArea.AddChild(iOSSettingsField))
                .AddChild(windowsArea.AddChild(windowsSettingsField))
                .AddChild(editorArea.AddChild(editorSettingsField))
                .AddChild(idpSettingsArea
                    .AddChild(obnenixSection)
                    .AddChild(googleSection)
                    .AddChild(facebookSection)
                    .AddChild(signinWithAppleSection)
                    .AddChild(twitterSection)));
                
            // The dependencies field is attached only when SettingManager reports an SDK
            // developer; otherwise it is created but never shown.
            if (SettingManager.IsSdkDeveloper)
            {
                developerArea.Add(nativeSdkDependenciesField);
                mainLayout.Add(developerArea);
            }
        }
        
        /// <summary>
        /// Each identity provider gets a toggle labelled with the settings member's display name,
        /// with that provider's settings indented beneath it.
        /// </summary>
        private VisualElement CreateIdpSeciton(SerializedProperty useProperty, SerializedProperty settingsProperty)
        {
            var section = new VisualElement();

            var useFipdField = new PropertyField(useProperty)
            {
                label = settingsProperty.displayName
            };
            section.Add(useFipdField);

            var settingsField = new PropertyField(settingsProperty);
            settingsField.style.marginLeft = new StyleLength(15.0f);
            section.Add(settingsField);
        
            // The settings block is shown only while the toggle is on; turning it off hides the
            // fields without clearing their values.
            useFipdField.RegisterValueChangeCallback(delegate(SerializedPropertyChangeEvent evt)
            {
                if (evt.changedProperty.boolValue)
                {
                    settingsField.style.display = DisplayStyle.Flex;
                }
                else
                {
                    settingsField.style.display = DisplayStyle.None;
                }
            });

            return section;
        }

        /// <summary>
        /// Reads the core settings straight from the serialized object, so unsaved inspector edits
        /// are included in the test request.
        /// </summary>
        private async void LoadInfodesk(VisualElement errorBoxArea)
        {
            var core = (Configuration.CoreSettings)propertyCoreSettings.boxedValue;
            
            // A server type not listed below leaves the base empty, so the request path is then
            // used with no host.
            var infodeskUrl = string.Empty;
            switch (core.serverType)
            {
                case Configuration.ServerType.Stage:
                    infodeskUrl = "https://infodesk.example";
                    break;
                case Configuration.ServerType.Runtime:
                    infodeskUrl = "https://infodesk.example";
                    break;
                case Configuration.ServerType.StageQA:
                    infodeskUrl = "https://qa-infodesk.example";
                    break;
                case Configuration.ServerType.RuntimeQA:
                    infodeskUrl = "https://qa-infodesk.example";
                    break;
                case Configuration.ServerType.Sandbox:
                    infodeskUrl = "https://sandbox-infodesk.example";
                    break;
                case Configuration.ServerType.Alpha:
                    infodeskUrl = "https://alpha-infodesk.example";
                    break;
                case Configuration.ServerType.Local:
                    // Trailing slashes are removed so that appending "/v2/app" produces a single
                    // separator.
                    infodeskUrl = core.localServerUrl.TrimEnd('/');
                    break;
            }
            // The query carries the app id, app version, market and the SDK version taken from
            // SdkVersion.
            var fullUrl = $"{infodeskUrl}/v2/app?appId={core.appId}&appVer={core.appVersion}&market={core.market}&sdkVer={SdkVersion.Version}&os=android&lang=kr&deviceId=tempdeviceid";
            using (var request = UnityWebRequest.Get(fullUrl))
            {
                var operation = request.SendWebRequest();
                // Yields between polls instead of blocking, so the editor keeps running while the
                // request is in flight.
                while (!operation.isDone)
                {
                    await Task.Yield();
                }

                if (request.result == UnityWebRequest.Result.Success)
                {
                    // Expects a JSON object whose "content" member holds an "appVerStatus" value,
                    // which is shown in the success dialog.
                    var response = JsonUtil.JsonToObject<System.Collections.Generic.Dictionary<string, object>>(request.downloadHandler.text);
                    GameLog.Verbose(TAG, nameof(LoadInfodesk), response);
                    var content = (System.Collections.Generic.Dictionary<string, object>)response["content"];
                    var appVerStatus = content["appVerStatus"];
                    EditorUtility.DisplayDialog("MidaVex Unity Configuration", $"Test OK.\r\n\r\nVersionStatus : {appVerStatus}", "OK");
                }
                else
                {
                    var errorText = request.error;
                    // A non-empty response body replaces the transport error text, because the
                    // body usually carries the server's own reason.
                    if (!string.IsNullOrEmpty(request.downloadHandler.text)) errorText = request.downloadHandler.text;
                    var error = new HelpBox("Test Failed\r\n"+"Reason : "+ errorText , HelpBoxMessageType.Error);
                    errorBoxArea.Add(error);
                    GameLog.Error(TAG, "LoadInfodesk - " + errorText);
                }
            }
        }
        
        /// <summary>
        /// The single save path for both the manual button and the auto-save timer: it writes the
        /// asset only if it is dirty, then calls SettingManager.ApplyConfiguration.
        /// </summary>
        private void SaveAndApply()
        {
            AssetDatabase.SaveAssetIfDirty(target);
            SettingManager.ApplyConfiguration();
        }
    }
}
