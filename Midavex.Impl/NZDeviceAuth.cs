/*
 * Signs the device in over HTTP and reports the outcome through a callback. It posts the app's
 * credentials as headers and the device and version details as the body to the open API's device
 * access-token endpoint. The endpoint's base address comes from the current configuration, so it
 * follows whichever server environment was selected there.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    public sealed class NZDeviceAuth
    {
        public static void Login(Action<bool, string, string> callback)
        {
            KGDebug.Verbose("DeviceLoginViaHTTP : " + NZSystemInternal.instance.deviceId);
            var uri = NZCore.instance.configuration.openApiUrl + "/service/v3/device/accessToken/create";

            var header = new Dictionary<string, object>
            {
                {"appId", NZCore.instance.configuration.appId},
                {"appSecret", NZCore.instance.configuration.appSecret}
            };

            var body = new Dictionary<string, object>
            {
                {"appVer", NZCore.instance.configuration.appVersion},
                {"sdkVer", NZUnity.sdkVersion},
                {"os", NZSystemInternal.instance.os},
                {"market", NZCore.instance.configuration.market},
                {"deviceId", NZSystemInternal.instance.deviceId},
                {"serialNo", NZSystemInternal.instance.serialNo}
            };

            KGDebug.Verbose(KGJson.ObjectToJson(body));

            // The callback is optional. On success it gets true, the device id and the token read
            // from the response's accessToken field; on any failure it gets false with both
            // strings null.
            NZWWW.Request(uri, NZWWW.NZHttpMethod.Post, header, body,
                false, (result, contents) =>
                {
                    if (result.isSuccess)
                    {
                        KGDebug.Debug("KGDeviceAuth::DeviceLoginViaHTTP Success. text : " + result);
                        var accessToken = (string)contents["accessToken"];
                        if (callback != null) callback(true, NZSystemInternal.instance.deviceId, accessToken);
                    }
                    else
                    {
                        KGDebug.Error("KGDeviceAuth::DeviceLoginViaHTTP Fail. error : " + result);
                        if (callback != null) callback(false, null, null);
                    }
                });
        }
    }
}
