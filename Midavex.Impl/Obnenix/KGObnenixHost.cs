/*
 * Wraps calls to the Obnenix account services (sign-up, profile lookup, token refresh, logout and
 * file upload) behind static methods that report through NZResult callbacks. KGObnenixHost
 * resolves the service base URLs once from configuration, and KGObnenixRequest appends endpoint
 * paths to them. Outside the Unity editor, sign-up, profile and logout go through the KGObnenixJS
 * bridge: the caller's callback is parked in a static field and invoked later from a static method
 * that the bridge calls back into. Inside the editor, the same operations are sent straight over
 * HTTP with NZWWW instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Midavex;
using Midavex.Base;
using Midavex.Impl.Internal;
using UnityEngine;
using Midavex.Impl.Common;

namespace Midavex.Impl.Obnenix
{
    class KGObnenixHost
    {
        /// <summary>
        /// Static readonly fields are resolved once, when the type is first used; each reads a
        /// named configuration entry and falls back to the given default base URL, so later
        /// configuration changes are not picked up.
        /// </summary>
        public static readonly string GameAPI = KGSession.configuration.ServiceUrl("obnenixGameApiUrl", "https://game-api.obnenix.com/");
        public static readonly string KAPI = KGSession.configuration.ServiceUrl("obnenixKapiUrl", "https://kapi.obnenix.com/");
        public static readonly string GameKAPI = KGSession.configuration.ServiceUrl("obnenixGameKapiUrl", "https://game-kapi.obnenix.com/");
        public static readonly string kauthAPI = KGSession.configuration.ServiceUrl("obnenixKauthUrl", "https://kauth.obnenix.com/");
        public static readonly string obnenixAPI = KGSession.configuration.ServiceUrl("obnenixKapiUrl", "https://kapi.obnenix.com/");
    }

     public class KGObnenixRequest
    {
        /// <summary>
        /// Holds the single pending sign-up callback for the bridge path, so a second sign-up
        /// started before the first reply replaces the first caller's callback.
        /// </summary>
        public static Action<NZResult> signUpCallback = null;

        public static Action<NZResult, Dictionary<string, object>> requestMeCallback = null;
        public static Action<NZResult> logoutCallback = null;
        /// <summary>
        /// Reads the token from the current NZCore account on every access, so requests always use
        /// the latest stored token rather than one captured earlier.
        /// </summary>
        public static string accessToken
        {
            get { return NZCore.instance.account.accessToken; }
        }

        /// <summary>
        /// Adds a bearer Authorization header and a form-encoded Content-Type to every call, then
        /// forwards NZWWW's result and parsed contents to the caller unchanged.
        /// </summary>
        public static void Request(string api, Dictionary<string, object> body, NZWWW.NZHttpMethod method, Action<NZResult, Dictionary<string, object>> callback)
        {

            Dictionary<string, object> headerDic = new System.Collections.Generic.Dictionary<string, object>();
            headerDic.Add("Authorization", "Bearer " + accessToken);
            headerDic.Add("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
            KGDebug.Verbose("ObnenixRequest : " + api);
            NZWWW.Request(api, method, headerDic, body, false, delegate (NZResult result, Dictionary<string, object> contents)
            {
                callback(result, contents);
            });
        }

        /// <summary>
        /// Convenience overload that always uses POST.
        /// </summary>
        public static void Request(string api, Dictionary<string, object> body, Action<NZResult, Dictionary<string, object>> callback)
        {
            Request(api, body, NZWWW.NZHttpMethod.Post, callback);
        }

        /// <summary>
        /// The attribute lets the AOT-compiled runtime hand this static method to native or
        /// JavaScript code as a callback; it must stay static and keep the Action&lt;int&gt;
        /// signature.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Action<int>))]
        public static void ObnenixLogin_OnSignUp(int code)
        {
            KGDebug.Verbose("[ObnenixLogin_OnSignUp] : " + code);
            // Only code 1 counts as success; any other value is mapped through
            // KGObnenixUtil.ConvertErrorCode, so for example a code of 0 becomes a failed
            // NZResult.
            if (code == 1)
            {
                signUpCallback(NZResult.Success(""));
            }
            else
            {
                // signUpCallback is called without a null check here, so this handler expects
                // RequestObnenixSignup to have stored a callback first.
                NZResult result = new NZResult(KGObnenixUtil.ConvertErrorCode(code));
                signUpCallback(result);
            }

        }

        /// <summary>
        /// The accessToken parameter shadows the static property, and only the editor branch uses
        /// it; the bridge path relies on the bridge's own session.
        /// </summary>
        public static void RequestObnenixSignup(string accessToken, Action<NZResult> callback)
        {
            if (!NZSystemInternal.IsUnityEditor())
            {
                // The callback must be stored before the bridge is created, because
                // ObnenixLogin_OnSignUp reads the static field when the reply arrives.
                signUpCallback = callback;
                NZCore.instance.CreateObnenix((KGObnenixJS jsObnenix) =>
                {                  
                    // The handler is registered before SignUp is called so that the reply has a
                    // target.
                    jsObnenix.SetOnSignUp(ObnenixLogin_OnSignUp);
                    jsObnenix.SignUp();
                });
            }
            else
            {
                string api = KGObnenixHost.KAPI + "v1/user/signup";
                Dictionary<string, object> headerDic = new Dictionary<string, object>();
                headerDic.Add("Authorization", "Bearer " + accessToken);
                // In the editor only the NZResult is passed on; the response body is discarded.
                NZWWW.Request(api, NZWWW.NZHttpMethod.Post, headerDic, null, false, delegate (NZResult result, Dictionary<string, object> contents)
                {
                    callback(result);
                });
            }
        }

        [AOT.MonoPInvokeCallbackAttribute(typeof(Action<IntPtr>))]
        public static void ObnenixLogin_OnRequestMe(IntPtr ptr)
        {
            // The bridge passes the profile as a native string pointer, which is copied into a
            // managed string before JSON parsing.
            string text1 = Marshal.PtrToStringAuto(ptr);
            KGDebug.Verbose("[ObnenixLogin_OnRequestMe] : " + text1);

            Dictionary<string, object> dict = KGJson.JsonToObject<Dictionary<string, object>>(text1);
            // A "code" key in the reply marks a failure; the parsed dictionary is passed to the
            // callback on both success and failure, so callers can inspect the error payload.
            if (dict.ContainsKey("code"))
            {
                int code = (int)dict["code"];
                requestMeCallback(new NZResult(KGObnenixUtil.ConvertErrorCode(code)), dict);
            }
            else
            {
                requestMeCallback(NZResult.Success(""), dict);
            }
        }

        /// <summary>
        /// Defaults needSaved to false, which makes the bridge call RequestMe without an explicit
        /// token.
        /// </summary>
        public static void RequestMyProfile(string accessToken, Action<NZResult, Dictionary<string, object>> callback)
        {
            KGDebug.Debug("KGObnenixRequest::RequestMyProfile - false");
            RequestMyProfile(accessToken, false, callback);
        }

        public static void RequestMyProfile(string accessToken, bool needSaved, Action<NZResult, Dictionary<string, object>> callback)
        {
            KGDebug.Debug("KGObnenixRequest::RequestMyProfile");
            if (!NZSystemInternal.IsUnityEditor())
            {
                requestMeCallback = callback;
                NZCore.instance.CreateObnenix((KGObnenixJS jsObnenix) =>
                {
                    jsObnenix.SetOnRequestMe(ObnenixLogin_OnRequestMe);

                    // With needSaved set, the given token is passed to the bridge explicitly;
                    // otherwise the bridge uses whatever token it already holds. The editor branch
                    // below ignores this flag.
                    if (needSaved)
                    {
                        jsObnenix.RequestMe(accessToken);
                    }
                    else
                    {
                        jsObnenix.RequestMe();
                    }
                });
            }
            else
            {
                string api = KGObnenixHost.KAPI + "v1/user/me";
                Dictionary<string, object> headerDic = new Dictionary<string, object>();
                headerDic.Add("Authorization", "Bearer " + accessToken);
                NZWWW.Request(api, NZWWW.NZHttpMethod.Post, headerDic, null, false, delegate (NZResult result, Dictionary<string, object> contents)
                {
                    callback(result, contents);
                });
            }
        }

        /// <summary>
        /// Refreshes through the platform's own server rather than the Obnenix auth endpoint,
        /// identifying the app and player with headers taken from configuration and the session
        /// data.
        /// </summary>
        public static void RefreshAccessToken(KGIdpProfile account, KGSessionData sessionAuthData, Action<NZResult, KGIdpProfile> callback)
        {
            KGDebug.Debug("Refresh Token from Platform Server.");

            String api = NZCore.instance.configuration.openApiUrl + "/service/v3/token/capri/refresh";
            string refreshToken = account.refreshToken;
            KGDebug.Debug("appId : " + NZCore.instance.configuration.appId);
            KGDebug.Debug("playerId : " + sessionAuthData.playerId);
            Dictionary<string, object> headerDic = new Dictionary<string, object>();
            headerDic.Add("Content-Type", "application/json; charset=UTF-8");
            headerDic.Add("appId", NZCore.instance.configuration.appId);
            headerDic.Add("appSecret", NZCore.instance.configuration.appSecret);
            headerDic.Add("zat", sessionAuthData.zinnyAccessToken);
            headerDic.Add("playerId", sessionAuthData.playerId);
            KGDebug.Debug("set Header Dic : " + headerDic);
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("refreshToken", refreshToken);

            // Only the body's key names are logged, not their values, so the refresh token does
            // not appear in the log.
            KGDebug.Debug("Refresh Token RequestBody : " + string.Join(", ", new List<string>(body.Keys).ToArray()));

            NZWWW.Request(api, NZWWW.NZHttpMethod.Post, headerDic, body, false, delegate (NZResult result, Dictionary<string, object> contents)
            {

                KGDebug.Debug("Refresh Token Response : " + result.code + ": result: " + contents);

                // On an HTTP failure the callback gets the original result and a null profile, and
                // nothing is saved.
                if (!result.isSuccess)
                {
                    callback(result, null);
                    return;
                }

                KGIdpProfile idpProfile = null;
                try
                {
                    string resultAccessToken = Convert.ToString(contents["access_token"]);
                    string resultRefreshToken = "";

                    // If the response omits a new refresh token, the old one from the account is
                    // kept. For example, a reply containing only access_token "B" for an account
                    // holding refresh token "R" yields a profile with "B" and "R".
                    if (contents.ContainsKey("refresh_token"))
                    {
                        resultRefreshToken = Convert.ToString(contents["refresh_token"]);
                        idpProfile = KGIdpProfile.CreateObnenixAccount(account.userId, resultAccessToken, resultRefreshToken);
                    }
                    else
                    {
                        idpProfile = KGIdpProfile.CreateObnenixAccount(account.userId, resultAccessToken, account.refreshToken);
                    }

                    // The new profile is persisted before the callback runs, so stored credentials
                    // are already updated when the caller sees success.
                    idpProfile.SaveToPersistentStorage();
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);
                    int code = NZResult.NZResultCode.ClientException;
                    callback(new NZResult(code), idpProfile);
                    return;
                }
                callback(result, idpProfile);

            });
        }

        /// <summary>
        /// Performs a standard OAuth refresh_token grant directly against the auth host, using the
        /// configured JavaScript key as client_id and a form-encoded body.
        /// </summary>
        public static void RequestRefreshAccessToken(KGIdpProfile account, Action<NZResult, KGIdpProfile> callback)
        {
            String api = KGObnenixHost.kauthAPI + "oauth/token";
            string refreshToken = account.refreshToken;

            string appKey = KGSession.configuration.obnenixJavascriptKey;

            Dictionary<string, object> headerDic = new Dictionary<string, object>();
            headerDic.Add("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");

            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("grant_type", "refresh_token");
            body.Add("client_id", appKey);
            body.Add("refresh_token", refreshToken);

            KGDebug.Debug("Refresh Token RequestBody : " + string.Join(", ", new List<string>(body.Keys).ToArray()));

            NZWWW.Request(api, NZWWW.NZHttpMethod.Post, headerDic, body, false, delegate (NZResult result, Dictionary<string, object> contents)
            {

                KGDebug.Debug("Refresh Token Response : " + contents);

                if (!result.isSuccess)
                {
                    callback(result, null);
                    return;
                }

                KGIdpProfile idpProfile = null;
                try
                {
                    string resultAccessToken = Convert.ToString(contents["access_token"]);
                    string resultRefreshToken = "";

                    // Same rule as RefreshAccessToken: if no refresh_token is returned, the
                    // account's existing refresh token is kept.
                    if (contents.ContainsKey("refresh_token"))
                    {
                        resultRefreshToken = Convert.ToString(contents["refresh_token"]);
                        idpProfile = KGIdpProfile.CreateObnenixAccount(account.userId, resultAccessToken, resultRefreshToken);
                    }
                    else
                    {
                        idpProfile = KGIdpProfile.CreateObnenixAccount(account.userId, resultAccessToken, account.refreshToken);
                    }

                    idpProfile.SaveToPersistentStorage();
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);

                    int code = NZResult.NZResultCode.ClientException;
                    callback(new NZResult(code), idpProfile);
                    return;
                }
                callback(result, idpProfile);

            });
        }

        [AOT.MonoPInvokeCallback(typeof(Action<int>))]
        public static void ObnenixLogin_OnLogout(int resultCode)
        {
            KGDebug.Verbose("[ObnenixLogin_OnLogout] : " + resultCode);
            // Unlike the other bridge handlers, this one tolerates a missing callback, and it
            // always runs the code through ConvertErrorCode with no special success value.
            if (logoutCallback != null)
                logoutCallback(new NZResult(KGObnenixUtil.ConvertErrorCode(resultCode)));
        }

        /// <summary>
        /// Uses the token of the current NZCore account.
        /// </summary>
        public static void RequestLogout(Action<NZResult> callback)
        {
            RequestLogout(accessToken, callback);
        }

        public static void RequestLogout(string accessToken, Action<NZResult> callback)
        {
            if (!NZSystemInternal.IsUnityEditor())
            {
                logoutCallback = callback;
                // Uses the existing bridge instance from NZCore instead of creating one with
                // CreateObnenix, so a bridge must already exist from an earlier sign-up or profile
                // request.
                KGObnenixJS jsObnenix = NZCore.instance.obnenixJS;
                jsObnenix.SetOnLogout(ObnenixLogin_OnLogout);
                jsObnenix.logout();
            }
            else
            {
                // In the editor, logout is sent to the game KAPI host rather than the KAPI host
                // used for sign-up and profile requests.
                String api = KGObnenixHost.GameKAPI + "v1/user/logout";
                Dictionary<string, object> headerDic = new Dictionary<string, object>();
                headerDic.Add("Authorization", "Bearer " + accessToken);
                NZWWW.Request(api, NZWWW.NZHttpMethod.Post, headerDic, null, false, delegate (NZResult result, Dictionary<string, object> contents)
                {
                    KGDebug.Debug("RequestLogout Response : " + result);
                    callback(result);

                });

            }
        }

        /// <summary>
        /// Upload variant for endpoints that return a JSON object. The header dictionary is
        /// string-to-string here because NZWWW.RequestUpload takes that type.
        /// </summary>
        public static void RequestUpload(string api, string filePath, Action<NZResult, Dictionary<string, object>> callback)
        {
            Dictionary<string, string> headerDic = new Dictionary<string, string>();
            headerDic.Add("Authorization", "Bearer " + accessToken);

            NZWWW.RequestUpload(api, filePath, headerDic, delegate (int code, string json)
            {
                Dictionary<string, object> dict = null;

                try
                {
                    dict = KGJson.JsonToObject<Dictionary<string, object>>(json);
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);
                    code = NZResult.NZResultCode.ClientException;
                }

                callback(new NZResult(code), dict);

            });
        }

        /// <summary>
        /// Same flow as the dictionary overload, for endpoints that return a JSON array; a parse
        /// failure likewise yields ClientException and a null list.
        /// </summary>
        public static void RequestUpload(string api, string filePath, Action<NZResult, List<object>> callback)
        {
            Dictionary<string, string> headerDic = new Dictionary<string, string>();
            headerDic.Add("Authorization", "Bearer " + accessToken);

            NZWWW.RequestUpload(api, filePath, headerDic, delegate (int code, string json)
            {
                List<object> list = null;

                try
                {
                    list = KGJson.JsonToObject<List<object>>(json);
                }
                catch (Exception ex)
                {
                    KGDebug.Exception(ex);
                    code = NZResult.NZResultCode.ClientException;
                }

                callback(new NZResult(code), list);
            });
        }
    }
}
