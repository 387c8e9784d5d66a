using System.Threading.Tasks;
using MidaVex.Editor.Core;

namespace MidaVex.Editor.SDK.IDP.Guest
{
    /// <summary>Guest sign-in. It comes with the login part (issue C); until then it is not set up, so IdpAuthManager leaves it out.</summary>
    internal class GuestAuthHandler : IIdpAuthHandler
    {
        public SdkResult<Nothing> Initialize() => new SdkResult<Nothing>(ResultCode.NotSupported, "guest sign-in is not set up in this Editor");

        public Task<SdkResult<IdpAccount>> ManualLoginAsync() => Task.FromResult(Initialize().ConvertType<IdpAccount>());
        public Task<SdkResult<IdpAccount>> AutoLoginAsync(IdpAccount account) => Task.FromResult(Initialize().ConvertType<IdpAccount>());
        public Task<SdkResult<Nothing>> LogoutAsync(IdpAccount account) => Task.FromResult(Initialize());
        public Task<SdkResult<Nothing>> UnregisterAsync(IdpAccount account) => Task.FromResult(Initialize());
    }
}
