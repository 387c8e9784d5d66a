/*
 * Wraps one app entry of an app group as a key-value SdkObject. The constructor copies the app id,
 * display name and option map out of AppGroupData.App and derives a service-available flag from
 * the app's notices. Each property reads and writes the underlying dictionary through its key
 * constant, so the object can also be passed on as that dictionary.
 */
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.SDK.Infodesk;
using System.Collections.Generic;
using System.Linq;

namespace MidaVex.Editor.SDK.API
{
    internal sealed class TALVORIXAppInfo : SdkObject
    {
        #region Constant

        private static readonly string keyAppId = "appId";
        private static readonly string keyDisplayName = "displayName";
        private static readonly string keyIsServiceAvailable = "isServiceAvailable";
        /// <summary>
        /// Key under which the app's whole DataMap is kept; OptionValue looks keys up inside that
        /// map.
        /// </summary>
        private static readonly string keyOptionValue = "dataMap";

        #endregion



        #region Constructor

        public TALVORIXAppInfo(AppGroupData.App app)
        {
            AppId = app.AppId;
            DisplayName = app.DataMap.GetValueOrDefault(keyDisplayName, string.Empty);
            // The service counts as unavailable as soon as any notice has a noticeType equal to
            // maintenance, ignoring case. An app with no notices counts as available, and a notice
            // without noticeType compares as an empty string and has no effect.
            IsServiceAvailable = !app.Notices.Any(notice =>
                string.Equals(((Dictionary<string, object>)notice).GetValueOrDefault("noticeType", string.Empty), "maintenance", System.StringComparison.OrdinalIgnoreCase));
            _OptionValue = app.DataMap;
        }

        #endregion

        #region Public Property
        public string AppId {
            get { return GetValueOrDefault(keyAppId, string.Empty); }
            private set { this[keyAppId] = value; }
        }

        public string DisplayName {
            get { return GetValueOrDefault(keyDisplayName, string.Empty); }
            private set { this[keyDisplayName] = value; }
        }

        public bool IsServiceAvailable {
            get { return GetValueOrDefault(keyIsServiceAvailable, false); }
            private set { this[keyIsServiceAvailable] = value; }
        }

        private Dictionary<string, object> _OptionValue {
            get { return GetValueOrDefault(keyOptionValue, new Dictionary<string, object>()); }
            set { this[keyOptionValue] = value; }
        }

        #endregion

        #region Public Function

        /// <summary>
        /// Looks the key up in the stored DataMap. A missing key gives an empty string, and a
        /// present value is turned into text with Convert.ToString, so a null value also comes back
        /// empty.
        /// </summary>
        public string OptionValue(string key)
        {
            object value;
            return _OptionValue.TryGetValue(key, out value) ? System.Convert.ToString(value) : string.Empty;
        }
        #endregion
        
    }
}
