/*
 * Asks the server for the client's country over HTTPS, sending only the app id, and returns the
 * country string from the response. The API info is built once in the static constructor, with the
 * session URI marked as not used.
 */
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Util;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace MidaVex.Editor.SDK.Service
{
    internal static class GeoService
    {
        private static readonly ServerApiInfo geoIpCountryUris;

        static GeoService()
        {
            geoIpCountryUris = new ServerApiInfo(ServerConstants.NotUsed, $"v3/util/country/get", HttpMethod.Post);
        }

        public static async Task<SdkResult<string>> RequestGeoCountryAsync()
        {
            var serverRequest = new ServerRequest.Builder()
                .SetServerApiInfo(geoIpCountryUris)
                .AddBody(ServerConstants.keyAppId, LazySingleton<SdkManager>.Instance.Configuration.AppId)
                .Build();

            // A failed call passes its code and message through, with an empty country.
            var apiResult = await ServerManager.Instance.SendRequestAsync(serverRequest, ServerManager.ProtocolType.Https);
            if (!apiResult.IsSuccess)
            {
                return new SdkResult<string>(apiResult.Code, apiResult.Message, string.Empty);
            }

            var response = apiResult.Content;
            var dict = response.ResponseContent;
            if (dict.TryGetValue("country", out var value))
            {
                string country = Convert.ToString(value);
                return new SdkResult<string>(apiResult.Code, apiResult.Message, country);
            }
            // A successful response that lacks a country entry becomes a ClientException result
            // with an empty value.
            return new SdkResult<string>(ResultCode.ClientException, "KeyNotFound : country", string.Empty);
        }
    }
}
