/*
 * Defines sign-in profile types that read provider fields from a payload dictionary, plus a
 * Facebook path that pushes the stored token into the Facebook SDK for Unity.
 * RefreshFacebookAccessToken loads the Facebook.Unity assembly by reflection and builds an
 * AccessToken from the current local player's Facebook profile. It assigns that token to
 * AccessToken.CurrentAccessToken and, if FB is not yet initialized, calls FB.Init with
 * OnInitComplete as its callback. The loaded assembly is kept in a static field that all three
 * static methods share. ClearFacebookAccessToken sets AccessToken.CurrentAccessToken to null. Until a
 * refresh has loaded the assembly, OnInitComplete and ClearFacebookAccessToken return without doing
 * anything.
 */
using Midavex.Base;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Midavex.SDK
{
    /// <summary>
    /// Adds nothing to the base profile except its own ToString label.
    /// </summary>
    public sealed class KGAppleGameCenterProfile : KGIdpProfile
    {
        internal KGAppleGameCenterProfile(Dictionary<string, object> dic) : base(dic)
        {

        }

        public override string ToString()
        {
            return string.Format("<KGAppleGameCenterProfile(idpCode:{0}, idpUserId:{1}, idpAccessToken:{2})>",
                                 this.idpCode,
                                 this.idpUserId,
                                 "****");
        }
    }

    /**
     * @if English
     * @brief Obnenix Guest Profile
     * @elseif Korean
     * @brief 카카오 게스트 프로필
     * @endif
     */
    public sealed class KGGuestProfile : KGIdpProfile
    {
        internal KGGuestProfile(Dictionary<string, object> dic) : base(dic)
        {

        }

        public override string ToString()
        {
            return string.Format("<KGGuestProfile(idpCode:{0}, idpUserId:{1}, idpAccessToken:{2})>",
                                 this.idpCode,
                                 this.idpUserId,
                                 "****");
        }
    }

    /**
     * @if English
     * @brief Facebook Profile
     * @elseif Korean
     * @brief Facebook Profile
     * @endif
     */
    public sealed class KGFacebookProfile : KGIdpProfile
    {
        /// <summary>
        /// Extra payload keys read only by the Facebook profile, on top of the base idpCode,
        /// idpUserId and idpAccessToken.
        /// </summary>
        private static readonly string keyName = "name";
        private static readonly string keyProfileImageUrl = "profileImageUrl";
        private static readonly string keyExpireTime = "expireTime";
        private static readonly string keyPermissions = "permissions";
        private static readonly string keyRefreshTime = "refreshTime";

        /**
         * @if English
         * @brief Player name.
         * @elseif Korean
         * @brief 플레이어 이름.
         * @endif
         */
        public string name
        {
            get
            {
                // Empty string, not null, when absent; profileImageUrl below does the same.
                return this.GetValueOrDefault(keyName, "");
            }
        }

        /**
         * @if English
         * @brief Url of the player’s profile picture.
         * @elseif Korean
         * @brief 플레이어 프로필 사진의 URL.
         * @endif
         */
        public string profileImageUrl
        {
            get
            {
                return this.GetValueOrDefault(keyProfileImageUrl, "");
            }
        }

        /**
         * @if English
         * @brief Time Zone Expiration Time Zone is a localized expiration time without time zone.
         * When the converted Expiration Time of the Coordinated Universal Time Zone is converted to the current time, a converted time, e.g. Expiring is shown in 60 days. Can be years or so.
         * @elseif Korean
         * @brief Time zone만료 시간 Time zone이 없는 으ически 만료MS.
         * Coordinated Universal Time Zone의 변환된 Expiration Time을 현재시간으로 바꿨을때 변환된 시간.  예를들어 Expiring in 60 days: 년 등.
         * @endif
         */
        public DateTime expireTime
        {
            get
            {
                // Stored as milliseconds since the Unix epoch in UTC: 86400000 gives 1970-01-02
                // 00:00 UTC, and a missing value gives the epoch itself, so an absent expiry reads
                // as long past.
                long expireTime = this.GetValueOrDefault(keyExpireTime, (long)0);
                DateTime dateTimeExpireTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(expireTime);
                return dateTimeExpireTime;
            }
        }

        public string[] permissions
        {
            get
            {
                // Null when absent; RefreshFacebookAccessToken passes an empty array instead when
                // it builds the token.
                return this.GetValueOrDefault(keyPermissions, (string[])null);
            }
        }

        /**
         * @if English
         * @brief Convert to Last Data Refresh Time Zone atime without time zone. If the converted Data Refresh Time of the Coordinated Universal Time Zone does not have a valid Refresh Time, the epoch time is output. Last Data Refresh Timezone If it is a ATime with No Time Zone and the Last Data Refresh Time in UTC Timezone is converted to the current time If a converted time like Last Data Refresh Date Time is displayed: May be a few minutes or years.
         * @elseif Korean
         * @brief Time zone 최종데이터 새로고침시간 Time zone이 없는 으로 civil MS 변환한다.  Coordinated Universal Time Zone의 변환 된 Data Refresh Time에 valid한 Refresh Time이 없으면 epoch time을 출력 함  Last Data Refresh Timezone은 Time Zone이없는시간이며 UTC Timezone의 Last Data Refresh Time을 현재시간으로 바꿨을때 변환된 시간.  예를들어 LastDataRefreshDatetime: 는 몇분 등이 표시된다.
         * @endif
         */
        public DateTime refreshTime
        {
            get
            {
                long refreshTime = this.GetValueOrDefault(keyRefreshTime, (long)0);
                // Unlike expireTime, a missing or zero refresh time falls back to the current UTC
                // time rather than the epoch, so the rebuilt token looks freshly refreshed.
                if (refreshTime == 0)
                {
                    return DateTime.UtcNow;
                }
                else
                {
                    DateTime hiscDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(refreshTime);
                    return hiscDateTime;
                }
            }
        }

        internal KGFacebookProfile(Dictionary<string, object> dic) : base(dic)
        {
            // OnInitComplete returns at once while no Facebook assembly has been loaded; once a
            // refresh has loaded it, each new Facebook profile logs the current FB initialization
            // state.
            OnInitComplete();
        }

        public override string ToString()
        {
            return string.Format("<KGFacebookProfile(idpCode:{0}, idpUserId:{1}, idpAccessToken:{2}, name:{3}, profileImageUrl:{4}, expireTime:{5}, permissions:{6}, refreshTime:{7})>",
                                 this.idpCode,
                                 this.idpUserId,
                                 "****",
                                 this.name,
                                 this.profileImageUrl,
                                 this.expireTime,
                                 this.permissions,
                                 this.refreshTime);
        }

        /// <summary>
        /// Does nothing unless a local player exists and is signed in with the Facebook code and a
        /// KGFacebookProfile.
        /// </summary>
        public static void RefreshFacebookAccessToken()
        {
            KGDebug.Debug("RefreshFacebookAccessToken");

            KGLocalPlayer localPlayer = KGLocalPlayer.currentPlayer;
            if(localPlayer != null && localPlayer.idpProfile != null && string.Equals(localPlayer.idpProfile.idpCode, KGIdpCodeString.Facebook, StringComparison.OrdinalIgnoreCase))
            {
                // The as test ensures that the cast below can't throw for some other profile type
                // that carries the Facebook code.
                if (localPlayer.idpProfile as KGFacebookProfile != null)
                {
                    KGFacebookProfile facebookProfile = (KGFacebookProfile)localPlayer.idpProfile;
                    if (facebookAssembly != null)
                        facebookAssembly = null;
                    // The assembly is reloaded by its simple name on every call and stored in the
                    // static field that OnInitComplete and ClearFacebookAccessToken read.
                    try { facebookAssembly = Assembly.Load("Facebook.Unity"); }
                    catch (System.IO.FileNotFoundException) { facebookAssembly = null; }
                    if (facebookAssembly == null)
                    {
                        KGDebug.Debug("Facebook.Unity.dll is Not Exist.");
                        return;
                    }

                    Type accessTokenType = facebookAssembly.GetType("Facebook.Unity.AccessToken");
                    // The arguments follow the order of the five-parameter AccessToken
                    // constructor: token, user ID, expiry, permissions, last refresh.
                    // Activator.CreateInstance matches the constructor by their runtime types, so
                    // each slot must keep its type.
                    object[] parameters = new object[5];
                    parameters[0] = facebookProfile.idpAccessToken;     // token
                    parameters[1] = facebookProfile.idpUserId;          // userId
                    parameters[2] = facebookProfile.expireTime;         // DateTime expirationTime
                    // Missing permissions become an empty array, so the token is built with no
                    // permissions.
                    if (facebookProfile.permissions == null)            // IEnumerable < string > permissions
                        parameters[3] = new string[] { };
                    else
                        parameters[3] = facebookProfile.permissions;
                    parameters[4] = facebookProfile.refreshTime;        // DateTime last

                    if (accessTokenInstance != null)
                        accessTokenInstance = null;

                    try
                    {
                        // A failed construction, such as no constructor matching these five types,
                        // is logged and ends the refresh before CurrentAccessToken is touched.
                        accessTokenInstance = Activator.CreateInstance(accessTokenType, parameters);
                    }
                    catch(Exception ex)
                    {
                        KGDebug.Debug("accessTokenInstance is null. Exception : " + ex);
                        return;
                    }

                    PropertyInfo currentAccessTokenPropertyInfo = accessTokenType.GetProperty("CurrentAccessToken", BindingFlags.Public | BindingFlags.Static);
                    // CurrentAccessToken is static, so SetValue ignores the target argument;
                    // passing the Type object works like passing null.
                    currentAccessTokenPropertyInfo.SetValue(accessTokenType, accessTokenInstance, null);

                    // Reads the property back and logs only whether it is set, never the token
                    // itself.
                    KGDebug.Debug("Facebook AccessToken : " + (currentAccessTokenPropertyInfo.GetValue(accessTokenType, null) != null ? "set" : "not set"));

                    Type fbType = facebookAssembly.GetType("Facebook.Unity.FB");
                    PropertyInfo isInitProterty = fbType.GetProperty("IsInitialized", BindingFlags.Public | BindingFlags.Static);
                    // FB.Init runs only when FB reports that it is not initialized; an SDK that is
                    // already initialized keeps its state and just gets the new token.
                    bool isInitilized = Convert.ToBoolean(isInitProterty.GetValue(fbType, null));
                    if (!isInitilized)
                    {
                        KGDebug.Debug("FB.IsInitialized is false");
                        // Picks the first public static Init overload that has exactly three
                        // parameters.
                        MethodInfo[] methodList = fbType.GetMethods(BindingFlags.Public | BindingFlags.Static);
                        MethodInfo initMethodInfo = null;
                        foreach (MethodInfo methodInfo in methodList)
                        {
                            if (methodInfo.Name.Equals("Init"))
                            {
                                KGDebug.Debug("Method Name is Init()");
                                if (methodInfo.GetParameters().Length == 3)
                                {
                                    KGDebug.Debug("Method parameters length is 3");
                                    initMethodInfo = methodInfo;
                                    break;
                                }
                            }
                        }

                        Type initDelegateType = facebookAssembly.GetType("Facebook.Unity.InitDelegate");
                        // OnInitComplete is private, static and parameterless. CreateDelegate
                        // binds it with a null target, which requires InitDelegate to have a
                        // matching void, parameterless signature; if it doesn't, the error is
                        // logged and Init is not called.
                        MethodInfo mi = typeof(KGFacebookProfile).GetMethod("OnInitComplete", BindingFlags.NonPublic | BindingFlags.Static);
                        Delegate initDelegate = null;
                        try
                        {
                            initDelegate = Delegate.CreateDelegate(initDelegateType, null, mi);
                        }
                        catch (Exception e)
                        {
                            KGDebug.Error("initDelegate is null. exception : " + e);
                            return;
                        }
                        // Init receives the callback as its first argument and null for the other
                        // two.
                        initMethodInfo.Invoke(null, new object[] { initDelegate, null, null });
                    }
                }
            }
        }

        /// <summary>
        /// Shared across calls and across profiles; each refresh replaces both fields.
        /// </summary>
        static object accessTokenInstance;
        static Assembly facebookAssembly;

        /**
         * @if English
         * @brief Callback for FB.Init
         * @elseif Korean
         * @brief FB.Init의 콜백
         * @note See https://developers.facebook.com/docs/reference/unity/current/class/FB/Init
         * @endif
         */
        static void OnInitComplete()
        {
            // Runs from every Facebook profile constructor as well as from the FB.Init callback.
            KGDebug.Debug("OnInitComplete called");
            if (facebookAssembly == null)
                return;

            Type fbType = facebookAssembly.GetType("Facebook.Unity.FB");
            PropertyInfo isInitProterty = fbType.GetProperty("IsInitialized", BindingFlags.Public | BindingFlags.Static);
            bool isInitilized = Convert.ToBoolean(isInitProterty.GetValue(fbType, null));
            if (isInitilized)
                KGDebug.Debug("Initialize the Facebook SDK Succeeded.");
            else
                KGDebug.Debug("Failed to Initialize the Facebook SDK");
        }

        public static void ClearFacebookAccessToken()
        {
            KGDebug.Debug("ClearFacebookAccessToken");
            // Sets CurrentAccessToken to null and logs whether it is set afterwards; when no refresh
            // has loaded the assembly, this method does nothing.
            if(facebookAssembly != null)
            {
                Type accessTokenType = facebookAssembly.GetType("Facebook.Unity.AccessToken");
                PropertyInfo currentAccessTokenPropertyInfo = accessTokenType.GetProperty("CurrentAccessToken", BindingFlags.Public | BindingFlags.Static);
                currentAccessTokenPropertyInfo.SetValue(accessTokenType, null, null);
                KGDebug.Debug("Facebook AccessToken : " + (currentAccessTokenPropertyInfo.GetValue(accessTokenType, null) != null ? "set" : "not set"));
            }
        }
    }

    /**
     * @if English
     * @brief Google Profile
     * @elseif Korean
     * @brief Google Profile
     * @endif
     */
    public sealed class KGGoogleProfile : KGIdpProfile
    {
        /// <summary>
        /// Adds nothing to the base profile except its own ToString label.
        /// </summary>
        internal KGGoogleProfile(Dictionary<string, object> dic) : base(dic)
        {

        }

        public override string ToString()
        {
            return string.Format("<KGGoogleProfile(idpCode:{0}, idpUserId:{1}, idpAccessToken:{2})>",
                                 this.idpCode,
                                 this.idpUserId,
                                 "****");
        }
    }
}
