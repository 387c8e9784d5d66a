/*
 * Wraps a dictionary of group data, exposing a timestamp and a list of App wrappers built from the
 * "apps" entry. Each App reads its notices, id and data map from its own dictionary. Every
 * property passes an empty default (0 for the timestamp) to GetValueOrDefault.
 */
using MidaVex.Editor.Core;

using System.Collections.Generic;
using System.Linq;

namespace MidaVex.Editor.SDK.Infodesk
{
    internal class AppGroupData : SdkObject
    {
        private static readonly string keyTimestamp = "timestamp";
        private static readonly string keyApps = "apps";

        public long Timestamp => GetValueOrDefault(keyTimestamp, 0L);

        public List<App> Apps
        {
            get
            {
                var appObjectList = GetValueOrDefault<List<object>>(keyApps, new List<object>());
                // Each element is cast to IDictionary, so an element of another type throws
                // InvalidCastException. A new list of new App wrappers is built on every get, so
                // edits to the returned list are not kept.
                var apps = appObjectList.Select(appObject => new App((IDictionary<string, object>)appObject)).ToList();
                return apps;
            }
        }

        public AppGroupData(IDictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public class App : SdkObject
        {
            private static readonly string keyNotices = "notices";
            private static readonly string keyAppId = "appId";
            private static readonly string keyDataMap = "dataMap";

            public List<object> Notices => GetValueOrDefault(keyNotices, new List<object>());
            public string AppId => GetValueOrDefault(keyAppId, string.Empty);
            public Dictionary<string, object> DataMap => GetValueOrDefault(keyDataMap, new Dictionary<string, object>());

            public App(IDictionary<string, object> dictionary) : base(dictionary)
            {
            }
        }
    }
}
