using System.Threading.Tasks;
using MidaVex.Editor.Core;
using SdkResult = MidaVex.Editor.Core.SdkResult<MidaVex.Editor.Core.Nothing>;

namespace MidaVex.Editor.SDK.IDP
{
    /// <summary>Sign in with Apple has no sign-in in the Editor: its handler does not initialize, and every call is not supported.</summary>
    internal partial class SiwaAuthHandler
    {
        private static Task<SdkResult<T>> NotSupported<T>() =>
            Task.FromResult(new SdkResult<T>(ResultCode.NotSupported, "Sign in with Apple is not supported in the Editor"));

        public Task<SdkResult<IdpAccount>> ManualLoginAsync() => NotSupported<IdpAccount>();
        public Task<SdkResult<IdpAccount>> AutoLoginAsync(IdpAccount account) => NotSupported<IdpAccount>();
        public Task<SdkResult> LogoutAsync(IdpAccount account) => NotSupported<Nothing>();
        public Task<SdkResult> UnregisterAsync(IdpAccount account) => NotSupported<Nothing>();
    }
}
