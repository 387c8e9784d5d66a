/*
 * Collects device and locale facts for the SDK and settles on a lowercase two-letter country code
 * for the player. Initialize must run first: it fills the set of valid region codes and reads OS,
 * language and device model through EngineUtil. SetCountryCodeAsync then picks the country from
 * the preference cache, an earlier geolocation answer, a fresh GeoService request or the system
 * region, in that order, and persists what it picks. UpdateCountryCode lets a caller overwrite
 * that choice. The device ID and the country share one preference group, so both survive restarts.
 */
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Service;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using MidaVex.Editor.Core.Unity.Util;

namespace MidaVex.Editor.SDK
{
    internal class LocaleManager : LazySingleton<LocaleManager>
    {
        private static readonly string TAG = typeof(LocaleManager).Name;

        public enum Orientation
        {
            Unknown = 0,
            Portrait = 1,
            Landscape = 2,
        }

        /// <summary>
        /// Fallback for any code that is empty or not in validCountryCodes; SetCountryCodeAsync
        /// persists it like any other code, so later runs reuse it instead of asking again.
        /// </summary>
        private static readonly string unknownCountryCode = "zz";
        private static readonly string prefName = "Locale";
        private static readonly string keyDeviceID = "deviceId";
        private static readonly string keyCountry = "country";

        private string deviceId = string.Empty;
        private string deviceModel = string.Empty;
        private string os = string.Empty;
        private string languageCode;
        private string countryCode = string.Empty;
        private string geoCountryCode = string.Empty;
        private SortedSet<string> validCountryCodes;

        /// <summary>
        /// Resolved lazily in three steps: the in-memory value, then the persisted preference, then
        /// a new GUID that is saved at once, so the same ID comes back after a restart unless the
        /// preference is cleared.
        /// </summary>
        public string DeviceId
        {
            get
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = PreferenceUtil.GetString(prefName, keyDeviceID, string.Empty);
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        deviceId = Guid.NewGuid().ToString();
                        PreferenceUtil.SetString(prefName, keyDeviceID, deviceId);
                    }
                }
                return deviceId;
            }
        }

        public string DeviceModel => deviceModel;

        public string SerialNo => Os;

        public string Os => os;

        public string OsVersion => Environment.OSVersion.VersionString;

        public string Telecom => "unknown";

        /// <summary>
        /// Scans interfaces in the order the OS lists them and returns on the first one that is up
        /// and is Ethernet or Wi-Fi; up interfaces of other kinds, such as loopback, are skipped,
        /// and "unknown" means none matched.
        /// </summary>
        public string NetworkType
        {
            get
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in nics)
                {
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet) return "ethernet";
                        if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) return "wifi";
                    }
                }
                return "unknown";
            }
        }

        public bool IsNetworkConnected => NetworkInterface.GetIsNetworkAvailable();

        public string LanguageCode => languageCode;

        public string CountryCode => countryCode;

        public string GeoCountryCode => geoCountryCode;

        public LocaleManager()
        {
        }

        /// <summary>
        /// Must run before any call that validates a country code, because GetValidCountryCode
        /// looks codes up in the set built here.
        /// </summary>
        public void Initialize()
        {
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            validCountryCodes = new SortedSet<string>();
            // Many cultures share a region, for example en-US and es-US both give "us", and the
            // SortedSet keeps one copy of each; codes are lowercased to match the lookup in
            // GetValidCountryCode.
            foreach (CultureInfo cultureInfo in cultures)
            {
                RegionInfo regionInfo = new RegionInfo(cultureInfo.Name);
                validCountryCodes.Add(regionInfo.TwoLetterISORegionName.ToLower());
            }

            os = EngineUtil.GetOs();
            languageCode = EngineUtil.GetSystemLanguageCode();
            deviceModel = EngineUtil.GetDeviceModel();
        }

        /// <summary>
        /// Null or empty input is ignored, so this path never clears the field or the stored
        /// preference; the value is stored as given, without the lowercasing and validation the
        /// other paths apply.
        /// </summary>
        public void UpdateCountryCode(string _countryCode)
        {
            if (!string.IsNullOrEmpty(_countryCode))
            {
                countryCode = _countryCode;
                PreferenceUtil.SetString(prefName, keyCountry, countryCode);
            }
        }

        /// <summary>
        /// Returns success without any request when a country is already cached, and uses the
        /// cached value exactly as stored. Only a network failure or server timeout from the
        /// geolocation request gives a failure result; countryCode then stays empty and nothing is
        /// persisted, so a later call tries again.
        /// </summary>
        public async Task<SdkResult<Nothing>> SetCountryCodeAsync()
        {
            countryCode = PreferenceUtil.GetString(prefName, keyCountry, string.Empty);
            GameLog.Verbose(TAG, "SetCountryCodeAsync cache - " + countryCode);
            if (string.IsNullOrEmpty(countryCode))
            {
                // geoCountryCode is set only by an earlier successful RequestGeoCountryCodeAsync
                // and is already normalized.
                if (!string.IsNullOrEmpty(geoCountryCode))
                {
                    countryCode = geoCountryCode;
                } else
                {
                    SdkResult<string> result = await RequestGeoCountryCodeAsync();
                    GameLog.Verbose(TAG, "SetCountryCodeAsync - " + result.Content);
                    if (result.IsSuccess)
                    {
                        countryCode = GetValidCountryCode(result.Content);
                    }
                    else
                    {
                        // Only these two codes are handed back to the caller; any other failure
                        // falls through to the system region below.
                        if (result.Code == ResultCode.NetworkFailure || result.Code == ResultCode.ServerTimeout)
                        {
                            return result.ConvertType<Nothing>();
                        }
                        // Example: a system region of "KR" becomes "kr", and a region missing from
                        // validCountryCodes becomes unknownCountryCode.
                        countryCode = GetValidCountryCode(RegionInfo.CurrentRegion.TwoLetterISORegionName);
                        GameLog.Verbose(TAG, "RegionInfo.CurrentRegion.TwoLetterISORegionName - " + countryCode);
                    }
                }
                // Persisting here means every later call takes the cache branch above.
                PreferenceUtil.SetString(prefName, keyCountry, countryCode);
            }
            return SdkResult<Nothing>.MakeSuccessResult();
        }

        /// <summary>
        /// On success the normalized code is kept in geoCountryCode for later SetCountryCodeAsync
        /// calls, but the raw API result is returned unchanged, so callers normalize Content
        /// themselves.
        /// </summary>
        public async Task<SdkResult<string>> RequestGeoCountryCodeAsync()
        {
            SdkResult<string> apiResult = await GeoService.RequestGeoCountryAsync();
            if (apiResult.IsSuccess)
            {
                geoCountryCode = GetValidCountryCode(apiResult.Content);
            }
            return apiResult;
        }

        /// <summary>
        /// Lowercases before both the lookup and the return, so "US" and "us" both yield "us";
        /// null, empty or unlisted codes yield unknownCountryCode.
        /// </summary>
        private string GetValidCountryCode(string countryCode)
        {
            if (string.IsNullOrEmpty(countryCode))
                return unknownCountryCode;

            return validCountryCodes.Contains(countryCode.ToLower()) ? countryCode.ToLower() : unknownCountryCode;
        }
    }
}
