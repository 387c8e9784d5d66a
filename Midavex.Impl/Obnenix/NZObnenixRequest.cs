/*
 * Sends HTTP requests to the Obnenix service through NZWWW, attaching a bearer token, and parses
 * each JSON reply into a dictionary or list before handing an NZResult and the parsed value to the
 * caller's callback. The generic Request and RequestUpload overloads read the token from the
 * shared NZCore account, while signup and profile take the token as an argument. When parsing
 * throws, the exception is logged, the result code is replaced, and the callback gets a null
 * response. The token refresh posts form fields to the OAuth endpoint, builds and saves a new
 * account profile, and passes that profile to the callback.
 */
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;
using System;
using System.Collections.Generic;

namespace Midavex.Impl.Obnenix
{


    public class NZObnenixRequest
    {
        /// <summary>
        /// Read from NZCore on every call rather than cached here, so a token replaced on the
        /// account is used by the next request.
        /// </summary>
        public static string accessToken
        {
            get
            {
                return NZCore.instance.account.accessToken;
            }
        }
        /// <summary>
        /// Uploads the file at filePath with the account's bearer token and expects a JSON object
        /// in reply; the HTTP code passes through unchanged unless parsing throws.
        /// </summary>
        public static void RequestUpload(string api, string filePath,
                                                    Action<NZResult, Dictionary<string, object>> callback)
        {
            var headers = new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken } };
            NZWWW.RequestUpload(api, filePath, headers, (code, json) =>
            {
                Dictionary<string, object> response = null;
                try
                {
                    // If json is not a JSON object, parsing throws, response stays null, and the
                    // caller receives ClientException with a null dictionary.
                    response = KGJson.JsonToObject<Dictionary<string, object>>(json);
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);

                    code = NZResult.NZResultCode.ClientException;
                }
                callback(new NZResult(code), response);
            });
        }

        /// <summary>
        /// Same upload as the dictionary overload but for replies that are a JSON array; which
        /// overload runs is decided by the callback's parameter type.
        /// </summary>
        public static void RequestUpload(string api, string filePath,
                                        Action<NZResult, List<object>> callback)
        {
            var headers = new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken } };
            NZWWW.RequestUpload(api, filePath, headers, (code, json) =>
            {
                List<object> response = null;
                try
                {
                    response = KGJson.JsonToObject<List<object>>(json);
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);

                    code = NZResult.NZResultCode.ClientException;
                }
                callback(new NZResult(code), response);
            });
        }

        /// <summary>
        /// Sends body with the given method as a form-encoded request authenticated with the shared
        /// account token; the API and the raw reply are both logged at verbose level.
        /// </summary>
        public static void Request(string api,
                                 Dictionary<string, object> body, NZWWW.NZHttpMethod method,
                                  Action<NZResult, Dictionary<string, object>> callback)
        {
            var headers = new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken }, { "Content-Type", "application/x-www-form-urlencoded;charset=utf-8" } };
            KGDebug.Verbose("ObnenixRequest : " + api);
            NZWWW.Request(api, method, headers, body, false, (code, json) =>
            {
                Dictionary<string, object> response = null;
                KGDebug.Verbose("ObnenixRequest - " + json);
                try
                {
                    response = KGJson.JsonToObject<Dictionary<string, object>>(json);
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);

                    code = NZResult.NZResultCode.ClientException;
                }
                callback(new NZResult(code), response);
            });
        }

        /// <summary>
        /// Shorthand for the overload above with the method fixed to POST.
        /// </summary>
        public static void Request(string api,
                                 Dictionary<string, object> body,
                                 Action<NZResult, Dictionary<string, object>> callback)
        {
            Request(api, body, NZWWW.NZHttpMethod.Post, callback);
        }


        /**
     * Obnenix API - signup.
      */

        public static void RequestObnenixSignup(string accessToken,
                                        Action<NZResult, Dictionary<string, object>> callback)
        {

            // Built from the NZObnenixHost.KAPI prefix, so the endpoint follows whatever host that
            // constant holds.
            string api = NZObnenixHost.KAPI + "v1/user/signup";

            // The accessToken parameter hides the static property of the same name, so this header
            // carries the token passed by the caller, not the one on the NZCore account.
            var headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + accessToken },
            };

            // No body and no Content-Type header are sent; the POST carries only the Authorization
            // header.
            NZWWW.Request(api, NZWWW.NZHttpMethod.Post, headers, null, false, (code, json) =>
            {
                Dictionary<string, object> response = null;
                KGDebug.Debug("RequestObnenixSignup Response : " + json);

                try
                {
                    response = KGJson.JsonToObject<Dictionary<string, object>>(json);
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);

                    code = NZResult.NZResultCode.ClientException;
                }
                callback(new NZResult(code), response);
            });
        }

        /**My Profile API
     *
     * @param accessToken Obnenix access token.
     * @param callback Callback of profile API.
     */
        public static void RequestMyProfile(string accessToken,
                                                 Action<NZResult, Dictionary<string, object>> callback)
        {

            // Unlike signup, this URL is a full literal rather than one built from
            // NZObnenixHost.KAPI.
            string api = "https://kapi.obnenix.com/v1/user/me";

            var headers = new Dictionary<string, string>
            {
                {"Authorization", "Bearer " + accessToken},
            };

            NZWWW.Request(api, NZWWW.NZHttpMethod.Post, headers, null, false, (httpCode, json) =>
            {
                Dictionary<string, object> response = null;

                KGDebug.Debug("RequestMyProfile Response : " + json);

                try
                {
                    response = KGJson.JsonToObject<Dictionary<string, object>>(json);
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);

                    // A parse failure is reported as the numeric code 4001, and the caller gets a
                    // null response.
                    httpCode = 4001;
                }


                callback(new NZResult(httpCode), response);
            });
        }

        /// <summary>
        /// Exchanges the account's refresh token for a new access token, using the configured
        /// JavaScript key as client_id; no Authorization header is sent, because the credentials
        /// travel in the form body.
        /// </summary>
        public static void RequestRefreshAccessToken(KGIdpProfile account, Action<NZResult, KGIdpProfile> callback)
        {
            string api = "https://kauth.obnenix.com/oauth/token";
            string refreshToken = account.refreshToken;
            string clientId = KGSession.configuration.obnenixJavascriptKey;

            var headers = new Dictionary<string, string>
            {
                {"Content-Type", "application/x-www-form-urlencoded;charset=utf-8"},
            };

            var body = new Dictionary<string, object> { { "grant_type", "refresh_token" }, { "client_id", clientId }, { "refresh_token", refreshToken } };

            // Only the key names are logged, so the token values do not appear in this line.
            KGDebug.Debug("Refresh Token RequestBody : " + string.Join(", ", body.Keys));

            NZWWW.Request(api, NZWWW.NZHttpMethod.Post, headers, body, false, (code, json) =>
            {
                Dictionary<string, object> response = null;
                KGDebug.Debug("Refresh Token Response : " + code);

                KGIdpProfile newAccountInfo = null;
                try
                {
                    response = KGJson.JsonToObject<Dictionary<string, object>>(json);
                    // A reply without access_token makes the dictionary indexer throw, so the
                    // callback gets ClientException with a null profile.
                    var accessTokenTemp = (string)response["access_token"];

                    // When the reply has no refresh_token, the existing one is kept. For example,
                    // a reply containing only access_token "A" yields a profile with token "A" and
                    // the old refresh token.
                    var newRefreshToken = "";
                    if (response.ContainsKey("refresh_token"))
                    {
                        newRefreshToken = (string)response["refresh_token"];
                        newAccountInfo = KGIdpProfile.CreateObnenixAccount(account.userId, accessTokenTemp, newRefreshToken);
                    }
                    else
                    {
                        newAccountInfo = KGIdpProfile.CreateObnenixAccount(account.userId, accessTokenTemp, account.refreshToken);
                    }

                    // The profile is saved before the callback runs; if saving throws, the
                    // callback still receives the built profile, but with ClientException as its
                    // code.
                    newAccountInfo.SaveToPersistentStorage();
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);

                    code = NZResult.NZResultCode.ClientException;
                }

                // Runs whether or not anything threw; newAccountInfo is null when the failure came
                // before the profile was created.
                callback(new NZResult(code), newAccountInfo);
            });

        }
    }
}
