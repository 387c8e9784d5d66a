/*
 * Builds GET requests against the infodesk base URL from SdkManager's configuration for three
 * endpoints, adding query parameters from the configuration and LocaleManager. Each request is
 * sent through HttpManager; on success the JSON body is parsed and its "content" object is wrapped
 * in the matching data type. A missing "content" key yields an empty dictionary, which still
 * builds a data object. A failed request is returned as the same result converted to the target
 * content type, keeping its code and message, so callers branch on IsSuccess.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using MidaVex.Core;
using MidaVex.Core.Unity;

using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Server;
using MidaVex.Editor.Core.Server.Http;
using MidaVex.Editor.Core.Util;

namespace MidaVex.Editor.SDK.Infodesk
{
    internal static class InfodeskService
    {

        private static readonly string TAG = typeof(InfodeskService).Name;

        /// <summary>
        /// Endpoint paths appended to ServerInformation.InfodeskUrl, the base address that all
        /// three requests share.
        /// </summary>
        private static readonly string httpInfodeskUri = "/v2/app";
        private static readonly string httpAppGroupUri = "/v2/appGroup";
        private static readonly string httpCustomOptionUri = "/v2/app/customOption";



        public static async Task<SdkResult<InfodeskData>>  LoadInfodeskByHttpAsync()
        {
            // Each call reads the configuration and locale anew, so a changed country or language
            // applies to the next request.
            string infodeskUri = SdkManager.Instance.Configuration.ServerInformation.InfodeskUrl + httpInfodeskUri;

            // Identifies the app, its version, the market, the SDK version and the device context;
            // the server answers with infodesk data for this single app.
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { ServerConstants.keyAppId, SdkManager.Instance.Configuration.AppId},
                { ServerConstants.keyAppVer, SdkManager.Instance.Configuration.AppVersion},
                { ServerConstants.keyMarket, SdkManager.Instance.Configuration.Market},
                { ServerConstants.keySdkVer, SdkVersion.Version},
                { ServerConstants.keyOs, LocaleManager.Instance.Os},
                { ServerConstants.keyLanguage, LocaleManager.Instance.LanguageCode},
                { ServerConstants.keyDeviceId, LocaleManager.Instance.DeviceId},
                { ServerConstants.keyCountry, LocaleManager.Instance.CountryCode},
            };

            // Parameters are added to the URL as a query string, since the GET request carries no
            // body.
            string requestUri = StringUtil.AddParametersToUrl(infodeskUri, parameters);
            GameLog.Verbose(TAG, $"LoadInfodeskByHttpAsync - {requestUri}");

            HttpRequest httpReqeust = new HttpRequest(requestUri, HttpMethod.Get);
            SdkResult< HttpResult >  apiResult = await HttpManager.RequestOnHttpAsync(httpReqeust);

            GameLog.Verbose(TAG, $"LoadInfodeskByHttpAsync - {apiResult}");

            // A non-success result from HttpManager skips parsing and falls through to the
            // conversion below.
            if (apiResult.IsSuccess)
            {
                HttpResult httpResult = apiResult.Content;
                // The body is parsed as a loose dictionary and only its "content" entry is used;
                // other top-level fields are ignored.
                Dictionary<string, object> httpContent = JsonUtil.JsonToObject<Dictionary<string, object>>(httpResult.Content);
                // Missing content becomes an empty dictionary rather than null, so the
                // InfodeskData constructor always receives a dictionary.
                Dictionary<string, object> infodeskContent = DictionaryUtil.GetValueOrDefault<Dictionary<string, object>>(httpContent, "content", new Dictionary<string, object>());
                InfodeskData infodeskData = new InfodeskData(infodeskContent);

                return SdkResult<InfodeskData>.MakeSuccessResult(infodeskData);
            }

            return  apiResult.ConvertType<InfodeskData>();
        }

        /// <summary>
        /// Queries the app group instead of a single app; LoadAppInfoListAsnyc calls it only after
        /// the country code has been set.
        /// </summary>
        public static async Task<SdkResult<AppGroupData>> LoadAppInfoListByHttpAsnyc()
        {
            string infodeskUri = SdkManager.Instance.Configuration.ServerInformation.InfodeskUrl + httpAppGroupUri;

            // Keyed by AppGroupId. The device id is sent twice, once as the device id and once
            // under the white-key parameter.
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { ServerConstants.keyAppGroupId, SdkManager.Instance.Configuration.AppGroupId},
                { ServerConstants.keyAppVer, SdkManager.Instance.Configuration.AppVersion},
                { ServerConstants.keyMarket, SdkManager.Instance.Configuration.Market},
                { ServerConstants.keySdkVer, SdkVersion.Version},
                { ServerConstants.keyOs, LocaleManager.Instance.Os},
                { ServerConstants.keyLanguage, LocaleManager.Instance.LanguageCode},
                { ServerConstants.keyDeviceId, LocaleManager.Instance.DeviceId},
                { ServerConstants.keyCountry, LocaleManager.Instance.CountryCode},
                { ServerConstants.keyWhiteKey, LocaleManager.Instance.DeviceId},
            };
            string requestUri = StringUtil.AddParametersToUrl(infodeskUri, parameters);

            HttpRequest httpReqeust = new HttpRequest(requestUri, HttpMethod.Get);
            SdkResult<HttpResult>  apiResult = await HttpManager.RequestOnHttpAsync(httpReqeust);

            GameLog.Verbose(TAG, $"LoadAppInfoListByHttpAsnyc - {apiResult}");

            if (apiResult.IsSuccess)
            {
                HttpResult httpResult = apiResult.Content;
                Dictionary<string, object> httpContent = JsonUtil.JsonToObject<Dictionary<string, object>>(httpResult.Content);
                Dictionary<string, object> appGroupContent = DictionaryUtil.GetValueOrDefault<Dictionary<string, object>>(httpContent, "content", new Dictionary<string, object>());
                AppGroupData appGroupData = new AppGroupData(appGroupContent);

                return SdkResult<AppGroupData>.MakeSuccessResult(appGroupData);
            }

            // Failures keep their code and message and carry no AppGroupData.
            return  apiResult.ConvertType<AppGroupData>();
        }


        /// <summary>
        /// Needs only the app id and language. GetCustomOptionValue calls it when the cache is
        /// empty or older than five minutes.
        /// </summary>
        public static async Task<SdkResult<CustomOptionData>> LoadCustomOptiopnByHttpAsnyc()
        {
            string infodeskUri = SdkManager.Instance.Configuration.ServerInformation.InfodeskUrl + httpCustomOptionUri;
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { ServerConstants.keyAppId, SdkManager.Instance.Configuration.AppId},
                { ServerConstants.keyLanguage, LocaleManager.Instance.LanguageCode},
            };
            string requestUri = StringUtil.AddParametersToUrl(infodeskUri, parameters);

            HttpRequest httpReqeust = new HttpRequest(requestUri, HttpMethod.Get);
            SdkResult<HttpResult>  apiResult = await HttpManager.RequestOnHttpAsync(httpReqeust);

            GameLog.Verbose(TAG, $"LoadCustomOptiopnByHttpAsnyc - {apiResult}");

            if (apiResult.IsSuccess)
            {
                HttpResult httpResult = apiResult.Content;
                Dictionary<string, object> httpContent = JsonUtil.JsonToObject<Dictionary<string, object>>(httpResult.Content);
                Dictionary<string, object> content = DictionaryUtil.GetValueOrDefault<Dictionary<string, object>>(httpContent, "content", new Dictionary<string, object>());
                // The options sit one level deeper, under "customOption" inside "content"; a
                // missing level at either step becomes an empty dictionary.
                Dictionary<string, object> customOption = DictionaryUtil.GetValueOrDefault<Dictionary<string, object>>(content, "customOption", new Dictionary<string, object>());
                CustomOptionData customOptionData = new CustomOptionData(customOption);

                return SdkResult<CustomOptionData>.MakeSuccessResult(customOptionData);
            }

            return apiResult.ConvertType<CustomOptionData>();
        }


    }
}
