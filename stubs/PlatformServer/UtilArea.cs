// Utilities of the open API: the country (the data file's geoCountry, standing in for a geo-IP lookup), for a known app.
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class UtilArea
    {
        public static void Register(Api api, PlatformData data)
        {
            api.Add(null, "POST", "v3/util/country/get", call =>
                data.App(call.AppId) == null
                    ? new ApiReply(404, $"unknown app: {call.AppId}")
                    : ApiReply.Ok(new JsonObject { ["country"] = data.GeoCountry }));
        }
    }
}
