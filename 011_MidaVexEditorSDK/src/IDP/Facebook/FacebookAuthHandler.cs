using System.Collections.Generic;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core;
using Newtonsoft.Json;

namespace MidaVex.Editor.SDK.IDP.Facebook
{
    /// <summary>Facebook sign-in. It comes with the login part (issue C); until then it is not set up, so IdpAuthManager leaves it out.</summary>
    internal class FacebookAuthHandler : IIdpAuthHandler
    {
        public SdkResult<Nothing> Initialize() => new SdkResult<Nothing>(ResultCode.NotSupported, "Facebook sign-in is not set up in this Editor");

        public Task<SdkResult<IdpAccount>> ManualLoginAsync() => Task.FromResult(Initialize().ConvertType<IdpAccount>());
        public Task<SdkResult<IdpAccount>> AutoLoginAsync(IdpAccount account) => Task.FromResult(Initialize().ConvertType<IdpAccount>());
        public Task<SdkResult<Nothing>> LogoutAsync(IdpAccount account) => Task.FromResult(Initialize());
        public Task<SdkResult<Nothing>> UnregisterAsync(IdpAccount account) => Task.FromResult(Initialize());
    }

    /// <summary>The Facebook user.</summary>
    internal class FacebookUserInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("token_for_business")]
        public string TokenForBusiness { get; set; }

        public static FacebookUserInfo Create(Dictionary<string, object> dictionary) =>
            JsonUtil.JsonToObject<FacebookUserInfo>(JsonUtil.ObjectToJson(dictionary));

        public static Dictionary<string, object> ToDictionary(FacebookUserInfo info) =>
            JsonUtil.JsonToObject<Dictionary<string, object>>(JsonUtil.ObjectToJson(info));
    }
}
