/*
 * Holds a player's session as string-keyed values in the NZObject base dictionary and mirrors it
 * to Unity PlayerPrefs as JSON. SaveToPersistentStorage serializes the whole dictionary under a
 * key built from the configured server type and app id. LoadFromPersistentStorage reads that JSON
 * back through the dictionary constructor and keeps only sessions that pass IsValid. Load and save
 * both do nothing when the editor configuration enables a custom device key.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;

namespace Midavex.Impl.Internal
{
    [Serializable]
    public sealed class KGSessionData : NZObject<string, object>
    {
        /**
         * Key values
         */
        private static readonly string keyPlayerId = "playerId";

        private static readonly string keyZinnyAccessToken = "zinnyAccessToken";

        private static readonly string keyExpiryTime = "expiryTime";

        /// <summary>
        /// Checks only that the player id and token are both non-empty; expiryTime is ignored, so
        /// an expired session still passes.
        /// </summary>
        internal Boolean IsValid()
        {
            KGDebug.Debug("IsValid Check");
            if (!String.IsNullOrEmpty(this.playerId) && !String.IsNullOrEmpty(this.zinnyAccessToken))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds an expiry rule to IsValid's checks: expiryTime must be strictly greater than the
        /// current UTC time from NZDateTime.GetMilliSeconds; a session saved without expiryTime
        /// reads as 0 here.
        /// </summary>
        internal Boolean IsValidDate()
        {
            long nowServerTimeOrMax = NZDateTime.GetMilliSeconds(DateTime.UtcNow);
            KGDebug.Debug("expiryTime : " + this.expiryTime + ", nowTime : " + nowServerTimeOrMax);
            if (!String.IsNullOrEmpty(this.playerId)
                && !String.IsNullOrEmpty(this.zinnyAccessToken)
                && this.expiryTime > nowServerTimeOrMax
            )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Read-only; the value comes only from a constructor or a loaded dictionary.
        /// </summary>
        public String playerId
        {
            get
            {
                return this.GetValueOrDefault<String, String>(keyPlayerId, null);
            }
        }

        public string zinnyAccessToken
        {
            get
            {
                return this.GetValueOrDefault<String, String>(keyZinnyAccessToken, null);
            }

            set { this[keyZinnyAccessToken] = value; }
        }

        public long expiryTime
        {
            get
            {
                return this.GetValueOrDefault<String, long>(keyExpiryTime, 0);
            }

            set
            {
                this[keyExpiryTime] = value;
            }
        }

        /// <summary>
        /// Returns null rather than throwing in every rejected case: custom device key mode, no
        /// saved string, JSON that does not parse to a dictionary, or a missing id or token. Expiry
        /// is not checked, so callers that need a live token must still call IsValidDate.
        /// </summary>
        internal static KGSessionData LoadFromPersistentStorage()
        {
            if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
            {
                KGDebug.Warning("KGSessionData::LoadFromPersistentStorage - Auto-login is disabled in customDeviceKey mode. Operation will be ignored.");
                return null;
            }

            String serverType = NZCore.instance.configuration.serverType.ToString();
            string appId = NZCore.instance.configuration.appId;

            // RemovePersistentStorage and SaveToPersistentStorage build this same key and all
            // three must stay identical; changing serverType or appId points at a different entry,
            // leaving the earlier session unread.
            string key = "MIDAVEX_UNITY_AUTHDATA_" + serverType + "_" + appId;
            string json = UnityEngine.PlayerPrefs.GetString(key, null);
            KGDebug.Verbose("Saved json length: " + (json == null ? 0 : json.Length));

            if (String.IsNullOrEmpty(json))
            {
                return null;
            }

            var authDataDic = KGJson.JsonToObject<Dictionary<string, object>>(json);
            
            if (authDataDic == null)
            {
                return null;
            }
            KGDebug.Verbose("Saved authDataDic: " + authDataDic);
            var authData = new KGSessionData(authDataDic);

            if (authData.IsValid())
            {
                KGDebug.Verbose("LoadFromPersistentStorage: " + authData.playerId);
                return authData;
            }

            return null;
        }

        /// <summary>
        /// Unlike load and save, this runs even in custom device key mode.
        /// </summary>
        internal static void RemovePersistentStorage()
        {
            String serverType = NZCore.instance.configuration.serverType.ToString();
            string appId = NZCore.instance.configuration.appId;

            string key = "MIDAVEX_UNITY_AUTHDATA_" + serverType + "_" + appId;
            UnityEngine.PlayerPrefs.SetString(key, null);
        }

        /// <summary>
        /// Returns true only after the JSON has been written; false means nothing was stored.
        /// </summary>
        internal Boolean SaveToPersistentStorage()
        {
            KGDebug.Verbose("SaveToPersistentStorage: " + this.playerId);

            if (NZEditorSDKConfiguration.instance.useCustomDeviceKey)
            {
                KGDebug.Warning("KGSessionData::SaveToPersistentStorage - Auto-login is disabled in customDeviceKey mode. Operation will be ignored.");
                return false;
            }

            String serverType = NZCore.instance.configuration.serverType.ToString();
            string appId = NZCore.instance.configuration.appId;

            string key = "MIDAVEX_UNITY_AUTHDATA_" + serverType + "_" + appId;
            // The whole base dictionary is serialized, so any extra keys on this object are saved
            // and reloaded with it.
            Dictionary<string, object> dictionary = this.GetDictionary();

            if (dictionary == null)
            {
                return false;
            }

            var json = KGJson.ObjectToJson(dictionary);

            if (String.IsNullOrEmpty(json))
            {
                return false;
            }

            UnityEngine.PlayerPrefs.SetString(key, json);

            return true;
        }

        public override String ToString()
        {
            return "{" + string.Format("\"playerId\":\"{0}\",\"zinnyAccessToken\":\"{1}\",\"expiryTime\":\"{2}\""
                , this.playerId, this.zinnyAccessToken, this.expiryTime.ToString()) + "}";
        }

        internal KGSessionData(string playerId, string zinnyAccessToken, long expiryTime)
        {
            this[keyPlayerId] = playerId;
            this[keyZinnyAccessToken] = zinnyAccessToken;
            this[keyExpiryTime] = expiryTime;
        }

        internal KGSessionData(string playerId, string zinnyAccessToken, long expiryTime, string nonce, string appId, string appSecret)
        {
            this[keyPlayerId] = playerId;
            this[keyZinnyAccessToken] = zinnyAccessToken;
            this[keyExpiryTime] = expiryTime;
        }

        /// <summary>
        /// Used by LoadFromPersistentStorage; the dictionary's keys must be playerId,
        /// zinnyAccessToken and expiryTime for the properties to find their values.
        /// </summary>
        internal KGSessionData(Dictionary<string, object> dic) : base(dic)
        {
        }
    }
}
