/*
 * Signs the user up to the game service or unlinks the user from it through the Obnenix request
 * helper. Each call hands the raw result to the callback. In both methods the code-200 branch and
 * the other branch make the same call, so the callback receives the result whether or not the
 * request succeeded.
 */
namespace Midavex.Impl.Obnenix
{
    using System;
    using System.Collections.Generic;
    using Midavex.Impl.Common;
    using Midavex.Impl.Message;
    using Base;

    class NZObnenixAuth
    {
        public void Register(Action<NZResult> callback)
        {
            // propertyKeys is sent as the literal two-character string "{}", not as a nested
            // dictionary.
            var parentParams = new Dictionary<string, object>()
            {
                { "propertyKeys", "{}" }
            };

            NZObnenixRequest.Request(NZObnenixHost.GameKAPI + "v1/user/signup", parentParams, (NZResult result, Dictionary<string, object> content) => {

                if(result.code == 200)
                {
                    callback(result);
                }
                else
                {
                    callback(result);
                }

            });
        }

        /// <summary>
        /// Sends no parameters. The response content is ignored, and only the result reaches the
        /// callback.
        /// </summary>
        public void Unregister(Action<NZResult> callback)
        {
            NZObnenixRequest.Request(NZObnenixHost.GameKAPI + "v1/user/unlink", new Dictionary<string, object>(), (NZResult result, Dictionary<string, object> content) => {

                if(result.code == 200)
                {
                    callback(result);
                }
                else
                {
                    callback(result);
                }
            });
        }
    }
}
