namespace Midavex.SDK
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using UnityEngine;
    using UnityEngine.Networking;
    using Midavex.Base;
    using Midavex.Base.Unity;
    using Midavex.SDK.Editor;
    using Midavex.SDK.Internal;

    using Midavex.Impl.Unity;

    /// <summary>
    /// KGApplication
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(KGRetain))]
    public sealed class KGApplication : MonoBehaviour
    {
        /// <summary>
        /// File name only; GetScreenShotPath joins it to Application.persistentDataPath, so each
        /// capture overwrites the same file.
        /// </summary>
        private static string screenShotName = "capture_screenShot.png";

        /// <summary>
        /// Static and shared by all instances; OnEnable creates it on first use and
        /// OnApplicationQuit shuts it down.
        /// </summary>
        internal static KGAsyncManager asyncManager;
        private static KGApplication instance;
        /// <summary>
        /// Static, so Awake's setup runs at most once per process even if several components or
        /// explicit Awake calls occur.
        /// </summary>
        private static bool initialized { get; set; }
        /// <summary>
        /// Not cached: every read sends a synchronous getSdkVersion request through
        /// InterfaceBroker.
        /// </summary>
        private static string sdkVersion { get => InterfaceBroker.RequestGet<string>("Zinny://Application.getSdkVersion"); }
        
        /// <summary>
        /// KGApplication Configuration Information
        /// </summary>
        public static KGConfiguration configuration
        {
            get
            {
                // Each read of the property issues a new getConfiguration request and wraps the
                // returned dictionary in a fresh KGConfiguration, so callers should hold the
                // result rather than read it repeatedly.
                Dictionary<string, object> result = InterfaceBroker.RequestGet<Dictionary<string, object>>("Zinny://Application.getConfiguration");
                return new KGConfiguration(result);
            }
        }

        /// <summary>
        /// Return KGApplication instance
        /// </summary>
        /// <returns></returns>
        public static KGApplication getInstance()
        {
            // Set only by the first Awake; null until that has run.
            return instance;
        }

        /// <summary>
        /// Create HTTP request via given URL and log the response
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public IEnumerator Request(string url)
        {
            KGDebug.Debug("Start Coroutine Request : " + url);

            // The using block disposes the request when the coroutine leaves the block, including
            // after the yield resumes.
            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                // The coroutine pauses here until the request completes, then checks the outcome.
                yield return www.Send();

                // On failure only the error text is logged; on success the body is logged and its
                // bytes are read into a local.
                if (www.isError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    KGDebug.Debug(www.downloadHandler.text);
                    byte[] results = www.downloadHandler.data;
                }
            }
        }
        #region MONO

        void Awake()
        {
            KGDebug.Verbose("KGApplication::Awake");
            // The setup below is guarded so a second Awake, whether from Unity or from the
            // explicit call in CreateSdkObject, returns without repeating it.
            if (!initialized)
            {
                initialized = true;
                instance = this;

                KGSharedData.LoadSharedData(true);
                if (KGSharedData.instance == null) KGDebug.Error("KGSharedData -> null");

                // Maps the configured debug level one-to-one onto KGDebug's level; a value
                // matching no case leaves the current log level unchanged.
                switch (KGSharedData.instance.configuration.debugLevel)
                {
                    case KGConfiguration.KGDebugLevel.Verbose:
                        {
                            KGDebug.logLevel = KGDebug.LogLevel.Verbose;
                            break;
                        }
                    case KGConfiguration.KGDebugLevel.Debug:
                        {
                            KGDebug.logLevel = KGDebug.LogLevel.Debug;
                            break;
                        }
                    case KGConfiguration.KGDebugLevel.Error:
                        {
                            KGDebug.logLevel = KGDebug.LogLevel.Error;
                            break;
                        }
                    case KGConfiguration.KGDebugLevel.None:
                        {
                            KGDebug.logLevel = KGDebug.LogLevel.None;
                            break;
                        }
                }

                KGDebug.Debug("MelvaViodk::DebugLevel -> " + KGDebug.logLevel + "");
                InterfaceBroker.Initialize();

                IntegratedIDProvider.Initialize();

                KGDebug.Verbose("Start SDK");

                // The continuation runs when the dependency check finishes: on Available it takes
                // the default Firebase app and sets Firebase logging to Debug, otherwise it logs
                // the returned status as an error.
                Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
                {
                    var dependencyStatus = task.Result;
                    if (dependencyStatus == Firebase.DependencyStatus.Available)
                    {
                        Firebase.FirebaseApp app = Firebase.FirebaseApp.DefaultInstance;
                        Firebase.FirebaseApp.LogLevel = Firebase.LogLevel.Debug;
                    }
                    else
                    {
                        UnityEngine.Debug.LogError(System.String.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                    }
                });

            }
        }

        void OnEnable()
        {
            KGDebug.Verbose("KGApplication::OnEnable");

            // Created only once across enables; mainThreadId is taken here because OnEnable runs
            // on Unity's main thread, giving the manager a reference thread id.
            if (asyncManager == null)
            {
                asyncManager = new KGAsyncManager();
                KGAsyncManager.mainThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            // Started on every enable, running the manager's coroutine on this component.
            StartCoroutine(asyncManager.MainThreadActionCoroutine());

            KGDebug.Verbose("KGSdk::OnEnable");
        }

        void OnDisable()
        {
            
        }

        void OnApplicationQuit()
        {
            KGDebug.Verbose("OnApplicationQuit");
            // Lets the shared async manager stop its work when the application exits.
            asyncManager.OnDisable();
        }

        
        internal static void CreateSdkObject()
        {
            // Convenience overload that passes true.
            CreateSdkObject(true);
        }

        internal static void CreateSdkObject(bool resetHandlers)
        {
            KGDebug.Setup(Application.isEditor);
            // Routes KGDebug messages to the Unity console: Error level goes to LogError, every
            // other level to Log. This subscription happens before the existence check, so it runs
            // on every call.
            KGDebug.logFunc += (level, x) =>
            {
                if (level == KGDebug.LogLevel.Error)
                {
                    UnityEngine.Debug.LogError(x);
                }
                else
                {

                    UnityEngine.Debug.Log(x);
                }
            };

            // If a KGApplication already exists in the scene nothing more is created, so repeated
            // calls from the public API build the SDK objects only once.
            if (FindObjectOfType<KGApplication>() != null) return;
            GameObject sdkObj = new GameObject("MelvaVioDK");
            KGApplication sdk = sdkObj.AddComponent<KGApplication>();
            // Awake is called explicitly; the static initialized flag makes any second call a
            // no-op, so setup happens exactly once whichever call comes first.
            sdk.Awake();

            GameObject mono = new GameObject("KGInternalMono");
            KGInternalMono internalmono = mono.AddComponent<KGInternalMono>();
            // The companion KGInternalMono object is created and awakened the same way, right
            // after this component.
            internalmono.Awake();

        }

        /// <summary>
        /// Unity environment initialization
        /// </summary>
        public static void Initialize()
        {
            KGDebug.Setup(Application.isEditor);
            CreateSdkObject();

            if (Application.platform == RuntimePlatform.Android
                || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Session.initialize is sent only on Android and iOS; the options builder returns
                // null, so the route carries no options.
                InterfaceBroker.Request("Zinny://Session.initialize", ()=>{ return null; });
            }
        }

        #endregion

        #region Permission

        private static void _RequestPermission(string permission, Action<KGResult, bool> callback)
        {
            // Captured by both lambdas below: the content handler stores the native answer and the
            // completion handler reads it, so the callback gets false if no content arrives.
            bool granted = false;

            // Editor, WebGL and desktop builds get NotSupported with granted false, and no route
            // is sent.
            if (Application.platform != RuntimePlatform.Android
                && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
                return;
            }

            // RequestAsync takes an options builder, a handler for the reply content and a
            // completion handler that receives the KGResult.
            InterfaceBroker.RequestAsync("Zinny://Application.requestPermission",
                () =>
                {
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    options.Add("permission", permission);
                    return options;
                },
                (content) => { granted = (bool)content["granted"]; },
                (result) => { if(callback != null) callback(result, granted); });
        }

        /// <summary>
        /// Request one of permissions listed in KGPermission class
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="callback"></param>
        public static void RequestPermission(string permission, KGResultCallbackWithPermissionGranted callback)
        {
            // Ensures the SDK objects exist before the native call; the false argument does not
            // change what CreateSdkObject does.
            CreateSdkObject(false);

            // Adapts the public delegate type to the Action form that the private method expects.
            _RequestPermission(permission, (x, y) => callback.Invoke(x, y));
        }

        private static void _CheckPermission(string permission, Action<KGResult, bool> callback)
        {
            bool granted = false;

            if (Application.platform != RuntimePlatform.Android
                && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
                return;
            }

            // Same flow as _RequestPermission but sends checkPermission, which reports the current
            // grant state.
            InterfaceBroker.RequestAsync("Zinny://Application.checkPermission",
                () =>
                {
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    options.Add("permission", permission);
                    return options;
                },
                (content) => { granted = (bool)content["granted"]; },
                (result) => { if (callback != null) callback(result, granted); });
        }

        /// <summary>
        /// Check whether given permission has been already granted to the application
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="callback"></param>
        public static void CheckPermission(string permission, KGResultCallbackWithPermissionGranted callback)
        {
            CreateSdkObject(false);

            _CheckPermission(permission, (x, y) => callback.Invoke(x, y));
        }

        /// <summary>
        /// Like _RequestPermission, but the whole list goes under a "permissions" key and the reply
        /// carries a single "granted" flag for it.
        /// </summary>
        private static void _RequestPermissions(List<string> permissions, Action<KGResult, bool> callback)
        {
            bool granted = false;

            if (Application.platform != RuntimePlatform.Android
                && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
                return;
            }

            InterfaceBroker.RequestAsync("Zinny://Application.requestPermissions",
                () =>
                {
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    // The list object itself goes into the options; changing it before the builder
                    // runs changes what is sent.
                    options.Add("permissions", permissions);
                    return options;
                },
                (content) => { granted = (bool)content["granted"]; },
                (result) => { if (callback != null) callback(result, granted); });
        }

        /// <summary>
        /// Request some of list of permissions
        /// </summary>
        /// <param name="permissions"></param>
        /// <param name="callback"></param>
        public static void RequestPermissions(List<string> permissions, KGResultCallbackWithPermissionGranted callback)
        {
            CreateSdkObject(false);

            _RequestPermissions(permissions, (x, y) => callback.Invoke(x, y));
        }

        private static void _CheckPermissions(List<string> permissions, Action<KGResult, bool> callback)
        {
            bool granted = false;

            if (Application.platform != RuntimePlatform.Android
                && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
                return;
            }

            // Same shape as _RequestPermissions with the checkPermissions route.
            InterfaceBroker.RequestAsync("Zinny://Application.checkPermissions",
                () =>
                {
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    options.Add("permissions", permissions);
                    return options;
                },
                (content) => { granted = (bool)content["granted"]; },
                (result) => { if (callback != null) callback(result, granted); });
        }

        /// <summary>
        /// Check whether given list of permissions has been already granted to the application
        /// </summary>
        /// <param name="permissions"></param>
        /// <param name="callback"></param>
        public static void CheckPermissions(List<string> permissions, KGResultCallbackWithPermissionGranted callback)
        {
            CreateSdkObject(false);

            _CheckPermissions(permissions, (x, y) => callback.Invoke(x, y));
        }

        /// <summary>
        /// Variant identified by an icon resource id string; the theme-based overload below sends
        /// the same route with different options.
        /// </summary>
        private static void _RequestPermissionsWithDescriptionPopup(List<string> permissions, List<string> optionalPermissions, string iconResourceId, Action<KGResult, bool> callback)
        {
            bool granted = false;

            if (Application.platform != RuntimePlatform.Android
                && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
                return;
            }

            InterfaceBroker.RequestAsync("Zinny://Application.requestPermissionsWithDescriptionPopup",
                () =>
                {
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    options.Add("permissions", permissions);
                    options.Add("optionalPermissions", optionalPermissions);
                    options.Add("iconResourceId", iconResourceId);
                    return options;
                },
                (content) => { granted = Convert.ToBoolean(content["granted"]); },
                (result) => { if (callback != null) callback(result, granted); });
        }

        /// <summary>
        /// Openes modal popup window with the permissions being explained in given order, 
        /// then tries to request for the permissions after user presses OK button on the popup
        /// </summary>
        /// <param name="permissions">List of permissions to be requested when user presses OK button on the popup</param>
        /// <param name="optionalPermissions">List of permissions that are optional to be granted</param>
        /// <param name="iconResourceId"></param>
        /// <param name="callback"></param>
        public static void RequestPermissionsWithDescriptionPopup(List<string> permissions, List<string> optionalPermissions, string iconResourceId, KGResultCallbackWithPermissionGranted callback)
        {
            CreateSdkObject(false);

            _RequestPermissionsWithDescriptionPopup(permissions, optionalPermissions, iconResourceId, (x, y) => callback.Invoke(x, y));
        }

        #endregion


        private static void removePath(KGTextureUtil.SavedTextureContext saved) {
            // The path is already in the options, so disposal is put off by 10000 ms rather than
            // done at once, leaving the saved file in place for that window; the sleep happens
            // inside the action handed to RunAsync.
            KGAsyncManager.instance.RunAsync(() => {
                KGDebug.Verbose("texture will be disposed in 10 secs..." + saved.path);

                Thread.Sleep(10000);

                saved.Dispose();
            });
        }

        private static Dictionary<string, object> getThemeDictionary(KGPermissionTheme theme)
        {

            // A null theme gives an empty dictionary, so the "theme" option is still present for
            // the native side.
            if (theme == null)
            {
                return new Dictionary<string, object>();
            }
            else
            {

                // Texture entries cannot be sent as-is, so each non-null icon or background
                // texture is saved to a file and its path is added under a separate key beside the
                // texture entry.
                Dictionary<string, object> themeObj = theme.AsDictionary();

                if (themeObj.ContainsKey(KGPermissionTheme.keyIconResource))
                {
                    object icon = themeObj[KGPermissionTheme.keyIconResource];

                    // save temporary as file and add its path to dictionary
                    if (icon != null)
                    {

                        // Throws InvalidCastException if the entry is not a Texture2D, and Add
                        // below throws if the path key is already present.
                        KGTextureUtil.SavedTextureContext saved = KGTextureUtil.SaveTexture((Texture2D)icon);
                        themeObj.Add(KGPermissionTheme.keyIconResourcePath, saved.path);

                        // Schedules deletion of the saved file; without it each themed request
                        // would leave a texture file behind.
                        removePath(saved);
                        
                    }
                }

                if (themeObj.ContainsKey(KGPermissionTheme.keyBackgroundResource))
                {
                    object backgroundResource = themeObj[KGPermissionTheme.keyBackgroundResource];

                    // save temporary as file and add its path to dictionary
                    if (backgroundResource != null)
                    {
                        KGTextureUtil.SavedTextureContext saved = KGTextureUtil.SaveTexture((Texture2D)backgroundResource);
                        themeObj.Add(KGPermissionTheme.keyBackgroundResourcePath, saved.path);

                        removePath(saved);
                    }
                }

                return themeObj;
            }
        }

        /// <summary>
        /// Theme overload: adds optionalGuarantee and a "theme" dictionary in which textures are
        /// replaced by saved file paths.
        /// </summary>
        private static void _RequestPermissionsWithDescriptionPopup(List<string> permissions, List<string> optionalPermissions, bool optionalGuarantee, KGPermissionTheme theme, Action<KGResult, bool> callback)
        {
            bool granted = false;

            if (Application.platform != RuntimePlatform.Android
                && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
                return;
            }

            InterfaceBroker.RequestAsync("Zinny://Application.requestPermissionsWithDescriptionPopup",
                () =>
                {
                    if (theme != null)
                        KGDebug.Debug(String.Format("textcolor type : " + theme.titleTextColor.GetType()));
                    
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    options.Add("permissions", permissions);
                    options.Add("optionalPermissions", optionalPermissions);
                    options.Add("optionalGuarantee", optionalGuarantee);
                    // getThemeDictionary runs inside the options builder, so textures are saved,
                    // and their delayed disposal starts, only when the request actually builds its
                    // options.
                    options.Add("theme", getThemeDictionary(theme));
                    return options;
                },
                (content) => { granted = Convert.ToBoolean(content["granted"]); },
                (result) => { if (callback != null) callback(result, granted); });
        }

        /// <summary>
        /// Openes modal popup window with the permissions being explained in given order, 
        /// then tries to request for the permissions after user presses OK button on the popup
        /// </summary>
        /// <param name="permissions">List of permissions to be requested when user presses OK button on the popup</param>
        /// <param name="optionalPermissions">List of permissions that are optional to be granted</param>
        /// <param name="optionalGuarantee"></param>
        /// <param name="theme"></param>
        /// <param name="callback"></param>
        public static void RequestPermissionsWithDescriptionPopup(List<string> permissions, List<string> optionalPermissions, bool optionalGuarantee, KGPermissionTheme theme, KGResultCallbackWithPermissionGranted callback)
        {
            CreateSdkObject(false);

            _RequestPermissionsWithDescriptionPopup(permissions, optionalPermissions, optionalGuarantee, theme, (x, y) => callback.Invoke(x, y));
        }

        #region Communication with native side

        /// <summary>
        /// Channels response back from native world to Unity
        /// </summary>
        /// <param name="message"></param>
        public void OnResponse(string message)
        {
            KGDebug.Debug("KGApplication::OnResponse : " + message);
            // Every reply from the native side, in any of the three formats, ends up in
            // InterfaceBroker.NotifyResponse.
            InterfaceBroker.NotifyResponse(message);
        }

        
        
        /// <summary>
        /// Same behaviour as OnResponse; only the log tag differs.
        /// </summary>
        public void OnResponseV1(string message)
        {
            KGDebug.Debug("KGApplication::OnResponseV1 : " + message);
            InterfaceBroker.NotifyResponse(message);
        }

        public void OnResponseBase64(string message)
        {
            KGDebug.Verbose("KGApplication::OnResponseBase64 : " + message);
            // The payload arrives Base64-encoded and is decoded before being handed to the broker;
            // logged at Verbose rather than Debug.
            InterfaceBroker.NotifyResponse(KGBase64.FromBase64(message));
        }

        public void TakeScreenShotUnity(string message)
        {
            KGDebug.Debug("TakeScreenShotUnity : " + message);

            // The previous capture is deleted first, so any file that DoScreenShot then finds at
            // this path comes from the new capture.
            string path = GetScreenShotPath();
            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);

            TakeScreenShot();
        }

        IEnumerator DoScreenShot()
        {
            // Waits until the frame has been rendered, so ReadPixels copies a finished screen
            // rather than a partly drawn one.
            yield return new WaitForEndOfFrame();
            
            string path = GetScreenShotPath();
            // Full-screen RGB24 texture without mipmaps; at 1920x1080 that is 1920*1080*3 =
            // 6,220,800 bytes of pixels before PNG encoding.
            Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();
            System.IO.File.WriteAllBytes(path, tex.EncodeToPNG());
            // The texture is destroyed right after encoding, since only the PNG file is used
            // afterwards.
            Destroy(tex);
            float time = 0.0f;
            // Polls every 0.1 s for up to 2.0 s, about 20 checks, for the file to appear;
            // WriteAllBytes has normally finished by then, so the loop usually exits at once.
            while (!System.IO.File.Exists(path) && time < 2.0f)
            {
                yield return new WaitForSeconds(0.1f);
                time += 0.1f;
            }

            // Screenshot listeners are told before the share request is sent, so they run even if
            // sharing fails.
            KGSNSShare.CallScreenShotEventListener(KGSNSShareEvent.ScreenShot);

            // Asks the native side to share the saved image by path; the reply and result handlers
            // are empty, so the outcome is not reported back to the caller.
            InterfaceBroker.RequestAsync("Zinny://Internal.shareImage",
                () => {
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    options.Add("imagePath", path);
                    return options;
                },
                (content) =>
                {
                    
                },
                (result) =>
                {
                });
        }

        /// <summary>
        /// Take Screen Shot
        /// </summary>
        public void TakeScreenShot()
        {
            // Runs as a coroutine on this component because the capture must wait for the end of
            // the frame.
            StartCoroutine(DoScreenShot());
        }

        /// <summary>
        /// return screenshot file's path
        /// </summary>
        /// <returns>screenshot file's path</returns>
        public string GetScreenShotPath()
        {
            // Builds "<persistentDataPath>/capture_screenShot.png"; the same path is used for
            // deleting, writing and sharing.
            string path = Application.persistentDataPath + "/" + screenShotName;
            KGDebug.Debug("ScreenShot path : " + path);

            return path;
        }

        #endregion
    }
}
