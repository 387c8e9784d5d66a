/*
 * Three levels an app update check can report, from none needed to required.
 */
namespace MidaVex.Editor.SDK.API
{
    internal enum TALVORIXAppUpdateStatus
    {
        NoNeedToUpdate,
        UpdateRecommended,
        UpdateRequired
    }
}
