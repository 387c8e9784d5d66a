/*
 * Wraps a dictionary of custom option values read by key as strings, and stamps UpdateTime with
 * the local time in milliseconds when the wrapper is created.
 */
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;

using System.Collections.Generic;
using MidaVex.Core;

namespace MidaVex.Editor.SDK.Infodesk
{
    internal class CustomOptionData : SdkObject
    {
        public long UpdateTime { get; private set; }

        public string GetValue(string key) => GetValueOrDefault(key, string.Empty);

        public CustomOptionData(IDictionary<string, object> dictionary) : base(dictionary)
        {
            UpdateTime = TimeUtil.CurrentTimeMillis();
        }
    }
}
