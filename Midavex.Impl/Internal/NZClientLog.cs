using Midavex.Base;
using System;
using System.Collections.Generic;
using Midavex.Impl.Common;

namespace Midavex.Impl.Internal
{
    internal class NZClientLog
    {
         /**
       *  LOG : Server Side
       */
        private static void WriteBasicLog(string code, string tag1, string tag2, Dictionary<string, object> body)
        {
            try
            {
                var openAPI = NZCore.instance.configuration.openApiUrl;

                if (string.IsNullOrEmpty(openAPI))
                {
                    KGDebug.Warning("KGClientLog::WriteBasicLog : openAPIUrl -> null");
                    return;
                }

                var headers = new Dictionary<string, object>
                    {
                    { "appId", KGSession.configuration.appId },
                    { "appSecret", KGSession.configuration.appSecret }
                    };

                var param = new Dictionary<string, object>
                    {
                        { "code", code },
                        { "tag1", tag1 },
                        { "tag2", tag2 },
                        { "logBody", body },
                        { "ttl", 2592000000L }
                    };

		        NZWWW.Request (openAPI + "/writeBasicLog", NZWWW.NZHttpMethod.Post, headers, param, false, 
                (result,contents) => { });

            }
            catch (Exception e)
            {
                KGDebug.Warning("WriteBasicLog -> " + e.Message);
            }

        }

        private static Dictionary<string, object> BuildCommonLogbody()
        {
            var body = new Dictionary<string, object>();
            try
            {
                body.Add("ttl", 2592000000L);

                body.Add("os", "unity");
                body.Add("appId", NZCore.instance.configuration.appId);
                body.Add("appVersion", NZCore.instance.configuration.appVersion);
                body.Add("market", NZCore.instance.configuration.market);
                body.Add("sdkVer", KGSession.sdkVersion);
                body.Add("deviceId", KGSystem.deviceId);
                body.Add("language", KGSystem.languageCode);
                body.Add("country", KGSystem.countryCode);

                if (KGSession.isLoggedIn)
                {
                    body.Add("playerId", KGLocalPlayer.currentPlayer.playerId);
                }
            } catch(Exception e)
            {
                KGDebug.Exception(e);
            }

            return body;
        }

        public static void HasPrevLoginData(KGIdpProfile account)
        {
            KGDebug.Warning("HasPrevLoginData - " + account.ToString());

            try
            {
                Dictionary<string, object> body = BuildCommonLogbody();

                body.Add("prevIdpCode", KGSession.idpAccount.idpCode);
                body.Add("prevIdpUserId", KGSession.idpAccount.userId);
                body.Add("idpCode", account.idpCode);
                body.Add("idpUserId", account.userId);

                WriteBasicLog("unityHasPrevLoginData", "", "", body);
            }catch ( Exception e)
            {
                KGDebug.Exception(e);
            }
        }

        public  static void GetZatFailed()
        {
            KGDebug.Warning("GetZatFailed - " + KGSession.isLoggedIn);

            try
            {
                var body = BuildCommonLogbody();

                body.Add("isAuthorized", KGSession.isLoggedIn);

                WriteBasicLog("unityGetZatFailed", "", "", body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
            }
        }

    }
}
