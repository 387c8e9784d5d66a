/*
 * Gathers device and locale details once, in the constructor of a lazily created singleton, and
 * serves them through read-only properties. The device id comes from an editor setting, from a
 * network adapter's hardware address in the editor, or from a GUID kept in Common.PlayerPrefs on
 * device. The language comes from the Windows user locale in the Windows editor or from Unity's system
 * language elsewhere. GetLocaleData later overwrites the country code from an HTTP lookup and,
 * outside the editor, asks native code for the language, whose answer lands in
 * NativeSystem_OnGetLanguage. Several values are fixed strings rather than queried ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using UnityEngine;
using Midavex.Base;
using Midavex.Impl.Common;

namespace Midavex.Impl.Internal
{
    public sealed class NZSystemInternal
    {
        /// <summary>
        /// Set by instance or CreateInstance, whichever runs first; since the constructor gathers
        /// every value, that first access does all the work.
        /// </summary>
        private static NZSystemInternal _instance = null;

        /// <summary>
        /// Windows API import; GetLanguageCode calls it only in the Windows editor.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetLocaleInfoEx(string lpLocaleName, long LCType, System.Text.StringBuilder lpLCData, int cchData);

        private string _deviceId;
        /// <summary>
        /// _countryCode and _languageCode are the only fields written after construction; the
        /// static methods below replace them.
        /// </summary>
        private string _countryCode;
        private string _languageCode;
        private string _deviceModel;
        private string _os;
        private string _osVersion;
        private string _serialNo;
        private string _telecom;
        private string _bundleId;

        public static NZSystemInternal instance
        {
            get
            {
                if(_instance == null )
                    _instance = new NZSystemInternal();

                return _instance;
            }
        }

        /// <summary>
        /// Same lazy creation as instance, for callers that want the values gathered early without
        /// reading any of them.
        /// </summary>
        public static void CreateInstance()
        {
            if(_instance == null)
                _instance = new NZSystemInternal();
        }

        private string GetDeviceID()
        {
            try
            {
                // A custom device key from the editor configuration takes priority on every
                // platform.
                if(NZEditorSDKConfiguration.instance.useCustomDeviceKey)
                    return NZEditorSDKConfiguration.instance.deviceKey;

                if(IsUnityEditor())
                {
                    // In the editor the id is the first adapter, in enumeration order, whose
                    // hardware address string is not empty; PhysicalAddress.ToString gives
                    // uppercase hex digits without separators. If no adapter has one, control
                    // falls through to the fixed id at the end.
                    var ifs = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                    foreach (var item in ifs)
                    {
                        if(!String.IsNullOrEmpty(item.GetPhysicalAddress().ToString()))
                        {
                            return item.GetPhysicalAddress().ToString();
                        }
                    }

                }
                else
                {
                    string uniqueIdentifierKey = "UniqueIdentifier";

                    // On device a GUID is made once and stored under this key, so later launches
                    // read back the same id as long as Common.PlayerPrefs keeps it.
                    string uniqueIdentifier = Common.PlayerPrefs.GetString(uniqueIdentifierKey, null);

                    if(String.IsNullOrEmpty(uniqueIdentifier))
                    {
                        uniqueIdentifier = System.Guid.NewGuid().ToString();

                        Common.PlayerPrefs.SetString(uniqueIdentifierKey, uniqueIdentifier);
                    }

                    return uniqueIdentifier;
                }
            } 
            catch (Exception ex)
            {
                KGDebug.Exception(ex);
            }

            // Reached when any step throws or no adapter has an address, so every such case yields
            // the same fixed id.
            return "FALLBACK_ID";
        }

        private int GetLcidWindows()
        {
            return GetUserDefaultLCID();
        }

        public static void GetLocaleData(Action<string> callback)
        {
            KGDebug.Verbose("GetLocaleData!");

            // The country comes from a POST to the configured open API, sending the app id and
            // secret.
            var infodeskUrl = NZCore.instance.configuration.openApiUrl + "/service/v3/util/country/get";
            var requestParam = new Dictionary<string, object> {
                        {"appId", NZCore.instance.configuration.appId},
                        {"appSecret", NZCore.instance.configuration.appSecret},
            };

            NZWWW.Request(infodeskUrl, NZWWW.NZHttpMethod.Post, requestParam, null, false, (NZResult result, Dictionary<string, object> contents) =>
            {
                // A failed request sets zz, and the callback always receives the stored field, so
                // it sees zz in that case.
                if(result.isSuccess)
                    NZSystemInternal.instance._countryCode = (string)contents["country"];
                else
                    NZSystemInternal.instance._countryCode = "zz";

                callback(NZSystemInternal.instance._countryCode);
            });
            
            // The native language request is fired right after the HTTP request without waiting,
            // so the two answers can arrive in either order; each writes only its own field.
            if(NZSystemInternal.IsUnityEditor()==false)
            {
                NativeSystem.GetNativeLanguage(new Action<System.IntPtr>(NZSystemInternal.NativeSystem_OnGetLanguage));
            }
        }

        /// <summary>
        /// MonoPInvokeCallback lets this static method be handed to native code under AOT
        /// compilation; it must stay static because native code calls it through a plain function
        /// pointer.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Action<System.IntPtr>))]
        public static void NativeSystem_OnGetLanguage(IntPtr ptr)
        {

            KGDebug.Verbose("[NativeSystem] OnGetLanguage");

            // PtrToStringAuto reads the pointer using the platform's default character set; the
            // result replaces the language code set by the constructor.
            string lc = Marshal.PtrToStringAuto(ptr);

            KGDebug.Debug("NativeSystem::OnGetLanguage : " + lc);

            NZSystemInternal.instance._languageCode = lc;
        }

        private string GetLanguageCode()
        {
            if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor)
            {
                // The Windows user locale id becomes a CultureInfo whose two-letter ISO name is
                // returned, e.g. LCID 1031 (de-DE) gives de.
                int lcidWindows = GetUserDefaultLCID();

                CultureInfo x = new CultureInfo(lcidWindows);

                return x.TwoLetterISOLanguageName;
            } 
            else
            {
                return Get2LetterISOCodeFromSystemLanguage();
            }
        }

        public static string Get2LetterISOCodeFromSystemLanguage()
        {
            var systemLanguage = Application.systemLanguage;
            // en is the result for any SystemLanguage value with no case below, and Unknown maps
            // to en explicitly; for example, Korean gives ko.
            string two_code = "en";
            switch (systemLanguage)
            {
                case SystemLanguage.Afrikaans: two_code = "af"; break;
                case SystemLanguage.Arabic: two_code = "ar"; break;
                case SystemLanguage.Basque: two_code = "eu"; break;
                case SystemLanguage.Belarusian: two_code = "be"; break;
                case SystemLanguage.Bulgarian: two_code = "bg"; break;
                case SystemLanguage.Catalan: two_code = "ca"; break;
                case SystemLanguage.Chinese: two_code = "zh"; break;
                case SystemLanguage.ChineseSimplified: two_code = "zh"; break;
                case SystemLanguage.ChineseTraditional: two_code = "zh"; break;
                case SystemLanguage.Czech: two_code = "cs"; break;
                case SystemLanguage.Danish: two_code = "da"; break;
                case SystemLanguage.Dutch: two_code = "nl"; break;
                case SystemLanguage.English: two_code = "en"; break;
                case SystemLanguage.Estonian: two_code = "et"; break;
                case SystemLanguage.Faroese: two_code = "fo"; break;
                case SystemLanguage.Finnish: two_code = "fi"; break;
                case SystemLanguage.French: two_code = "fr"; break;
                case SystemLanguage.German: two_code = "de"; break;
                case SystemLanguage.Greek: two_code = "el"; break;
                case SystemLanguage.Hebrew: two_code = "iw"; break;
                case SystemLanguage.Hungarian: two_code = "hu"; break;
                case SystemLanguage.Icelandic: two_code = "is"; break;
                case SystemLanguage.Indonesian: two_code = "in"; break;
                case SystemLanguage.Italian: two_code = "it"; break;
                case SystemLanguage.Japanese: two_code = "ja"; break;
                case SystemLanguage.Korean: two_code = "ko"; break;
                case SystemLanguage.Latvian: two_code = "lv"; break;
                case SystemLanguage.Lithuanian: two_code = "lt"; break;
                case SystemLanguage.Norwegian: two_code = "no"; break;
                case SystemLanguage.Polish: two_code = "pl"; break;
                case SystemLanguage.Portuguese: two_code = "pt"; break;
                case SystemLanguage.Romanian: two_code = "ro"; break;
                case SystemLanguage.Russian: two_code = "ru"; break;
                case SystemLanguage.SerboCroatian: two_code = "sh"; break;
                case SystemLanguage.Slovak: two_code = "sk"; break;
                case SystemLanguage.Slovenian: two_code = "sl"; break;
                case SystemLanguage.Spanish: two_code = "es"; break;
                case SystemLanguage.Swedish: two_code = "sv"; break;
                case SystemLanguage.Thai: two_code = "th"; break;
                case SystemLanguage.Turkish: two_code = "tr"; break;
                case SystemLanguage.Ukrainian: two_code = "uk"; break;
                case SystemLanguage.Unknown: two_code = "en"; break;
                case SystemLanguage.Vietnamese: two_code = "vi"; break;
            }
            return two_code;
        }

        /// <summary>
        /// Returns the runtime's OS version string, the same text GetOSVersion returns, so
        /// deviceModel and osVersion always match.
        /// </summary>
        private string GetDeviceModel()
        {
            return Environment.OSVersion.VersionString;
        }

        private string GetOS()
        {
            return "android";
        }

        private string GetOSVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        private string GetSerialNo()
        {
            try
            {
                // Gives windows in the editor and webgl everywhere else; the empty catch and the
                // final return also give windows.
                if(IsUnityEditor())
                {
                    return "windows";
                }
                else
                {
                    return "webgl";
                }
            }
            catch (Exception) 
            {
            }

            return "windows";
        }

        private string GetTelecom()
        {
            return "unknown";
        }

        public static bool IsUnityEditor()
        {
            try
            {
                // True only for the macOS, Windows and Linux editor platforms; if reading the
                // platform throws, the code treats it as the editor.
                if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor ||
                    UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor ||
                    UnityEngine.Application.platform == UnityEngine.RuntimePlatform.LinuxEditor)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Runs each getter once and caches the result; only country and language are written again
        /// later, by GetLocaleData and its native callback.
        /// </summary>
        internal NZSystemInternal()
        {
            KGDebug.Verbose("New NZSystemInternal");

            this._deviceId = this.GetDeviceID();
            KGDebug.Verbose("GetDeviceID: " + this._deviceId);

            // Country stays zz until GetLocaleData's lookup finishes.
            this._countryCode = "zz";

            this._deviceModel = this.GetDeviceModel();
            KGDebug.Verbose("GetDeviceModel");

            this._os = this.GetOS();
            KGDebug.Verbose("GetOS");

            this._osVersion = this.GetOSVersion();
            KGDebug.Verbose("GetOSVersion");

            this._serialNo = this.GetSerialNo();
            KGDebug.Verbose("GetSerialNo: " + this._serialNo);

            this._telecom = this.GetTelecom();
            KGDebug.Verbose("GetTelecom");

            this._bundleId = "BUNDLE_ID";

            try
            {
                this._languageCode = this.GetLanguageCode();
            }
            catch
            {
                // Any exception from the locale lookup, such as from the Windows call or from
                // CultureInfo on an unsupported LCID, leaves the language as zz.
                this._languageCode = "zz";
            }
        }

        public string deviceId { get { return this._deviceId; } }
        public string countryCode { get { return this._countryCode; } }
        public string languageCode { get { return this._languageCode; } }
        public string deviceModel { get { return this._deviceModel; } }
        public string os { get { return this._os; } }
        public string osVersion { get { return this._osVersion; } }
        /// <summary>
        /// networkType and isNetworkConnected return fixed values and query nothing.
        /// </summary>
        public string networkType { get { return "wifi"; } }
        public string serialNo { get { return this._serialNo; } }
        public string telecom { get { return this._telecom; } }
        public string bundleId { get { return this._bundleId; } }
        internal bool isNetworkConnected { get { return true; } }
    }
}
