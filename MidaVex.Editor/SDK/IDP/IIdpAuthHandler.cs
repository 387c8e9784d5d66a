/*
 * Contract each identity provider implements: setup, manual and automatic login, and logout and
 * unregister for a given account.
 */
using MidaVex.Editor.Core;
using System.Threading.Tasks;

namespace MidaVex.Editor.SDK.IDP
{
    internal interface IIdpAuthHandler
    {
        SdkResult<Nothing> Initialize();
        Task<SdkResult<IdpAccount>> ManualLoginAsync();
        Task<SdkResult<IdpAccount>> AutoLoginAsync(IdpAccount account);
        Task<SdkResult<Nothing>> LogoutAsync(IdpAccount account);
        Task<SdkResult<Nothing>> UnregisterAsync(IdpAccount account);
    }
}
