/*
 * Initialize always returns a NotExistData failure with the message "fail" and no content.
 */
using MidaVex.Editor.Core;
using SdkResult = MidaVex.Editor.Core.SdkResult<MidaVex.Editor.Core.Nothing>;

namespace MidaVex.Editor.SDK.IDP
{
    internal partial class SiwaAuthHandler : IIdpAuthHandler
    {
        public SdkResult Initialize()
        {
            return new SdkResult(ResultCode.NotExistData, "fail", null);
        }
    }
}
