/*
 * Builds the request objects sent for login, logout, token refresh, account linking and player
 * profile calls. Each factory that builds a request fills a dictionary from the app configuration,
 * the system info singletons and the given profile or session data. It passes that dictionary to
 * the three-argument constructor, so the dictionary becomes the body and the header starts as an
 * empty dictionary. A caller can then put a transaction number into the header through
 * transactionNo and turn the request into text with RequestString or its Base64 form. Invalid
 * input yields null, and in the factories wrapped in try blocks any exception is logged through
 * KGDebug and also yields null.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Midavex;
using Midavex.Base;


namespace Midavex.Impl.Internal
{
    /// <summary>
    /// Holds one request: a routing uri, an open API path, and header and body dictionaries. The
    /// getters return the dictionaries themselves, so a caller that changes them changes what
    /// RequestString later serializes.
    /// </summary>
    public sealed class KGSessionRequest
    {
        /// <summary>
        /// Keys for the transaction number and the login fields; keyLoginType takes one of the two
        /// values below, chosen by each login factory's autoLogin flag.
        /// </summary>
        private static readonly string keyTransactionNo = "txNo";
        private static readonly string keySerialNo = "serialNo";
        private static readonly string keyIdpId = "idpId";
        private static readonly string keyAccessToken = "accessToken";
        private static readonly string keyZAT = "zat";
        private static readonly string keyLoginType = "loginType";
        private static readonly string keyLoginType_Auto = "auto";
        private static readonly string keyLoginType_Manual = "manual";

        /// <summary>
        /// Client and device keys shared by the login, logout, refresh and token requests.
        /// </summary>
        private static readonly string keyAppId = "appId";
        private static readonly string keyAppSecret = "appSecret";
        private static readonly string keyAppVer = "appVer";
        private static readonly string keySdkVer = "sdkVer";
        private static readonly string keyOS = "os";
        private static readonly string keyMarket = "market";
        private static readonly string keyLanguage = "lang";
        private static readonly string keyCountry = "country";
        private static readonly string keyDeviceId = "deviceId";
        private static readonly string keyTelecom = "telecom";
        private static readonly string keyDeviceModel = "deviceModel";
        private static readonly string keyOSVer = "osVer";
        private static readonly string keyNetwork = "network";

        /// <summary>
        /// Keys for player lookups; keyFields names a list of the profile fields the request asks
        /// for.
        /// </summary>
        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyFields = "fields";
        private static readonly string keyPlayerIds = "playerIds";

        /// <summary>
        /// Keys for looking players up by identity provider code and a list of provider user ids.
        /// </summary>
        private static readonly string keyIdpCode = "idpCode";
        private static readonly string keyIdpIds = "idpIds";

        private static readonly string keyCustomProperty = "customProperty";
        private static readonly string keyAgreement = "agreement";
        /// <summary>
        /// Holds the same string as keyLanguage, so the two cannot both be added to one dictionary
        /// with Add, which throws ArgumentException on a repeated key.
        /// </summary>
        private static readonly string keyLanguageCode = "lang";
        private static readonly string keyFillOnline = "fillInOnline";

        private string _uri;
        /// <summary>
        /// Open API path stored with the uri; it is exposed through its getter but is not part of
        /// RequestString or ToString.
        /// </summary>
        private string _openApiUrl;
        private Dictionary<string, object> _header;
        private Dictionary<string, object> _body;

        public string uri { get { return _uri; } }
        public string openApiUrl { get { return _openApiUrl; } }
        public Dictionary<string, object> header { get { return _header; } }
        public Dictionary<string, object> body { get { return _body; } }

        /// <summary>
        /// Reads and writes the transaction number under the txNo header key. The getter returns 0
        /// when the header is null or lacks the key, and it unboxes with an int cast, so a value
        /// stored there as another type, such as a long, throws InvalidCastException.
        /// </summary>
        public int transactionNo
        {
            get 
            {
                if (_header != null && _header.ContainsKey (keyTransactionNo))
                    return (int)_header [keyTransactionNo];
                return 0;
            }
            set 
            {
                // The four-argument constructor accepts a null header, so the setter creates one
                // on first use.
                if (_header == null)
                    _header = new Dictionary<string, object>();

                if (_header.ContainsKey (keyTransactionNo))
                    _header.Remove (keyTransactionNo);

                // Any earlier number is replaced, so the header keeps a single txNo entry.
                _header [keyTransactionNo] = value;
            }
        }

        /// <summary>
        /// Writes a JSON-like object with uri, header and body keys; the uri is put between quotes
        /// as given, while header and body go through KGJson.
        /// </summary>
        public override string ToString ()
        {
            return "{" +
                string.Format("\"uri\":\"{0}\",\"header\":{1},\"body\":{2}", uri, KGJson.ObjectToJson(header), KGJson.ObjectToJson(body)) +
                "}";
        }

        /// <summary>
        /// Uses the given header as is, including null; transactionNo creates a header on write if
        /// this one is null.
        /// </summary>
        internal KGSessionRequest( string uri, string openApiUrl, Dictionary<string, object> header, Dictionary<string, object> body )
        {
            _uri = uri;
            _openApiUrl = openApiUrl;
            _header = header;
            _body = body;
        }

        /// <summary>
        /// Used by every factory below: the dictionary they build arrives here as body, and the
        /// header is a new empty dictionary that transactionNo can fill later.
        /// </summary>
        internal KGSessionRequest( string uri, string openApiUrl, Dictionary<string, object> body )
        {
            _uri = uri;
            _openApiUrl = openApiUrl;
            _header = new Dictionary<string, object>();
            _body = body;
        }

        /// <summary>
        /// Serializes a three-element list in the fixed order uri, header, body. For a ZAT login
        /// after transactionNo = 7, the list holds the uri string, a header with txNo 7, and then
        /// the body with the login fields.
        /// </summary>
        public string RequestString()
        {
            List<object> requestList = new List<object>();
            requestList.Add(_uri);
            requestList.Add(_header);
            requestList.Add(_body);
		    return KGJson.ObjectToJson(requestList);
        }

        /// <summary>
        /// Encodes the RequestString text as UTF-8 bytes and then as Base64, so the result is plain
        /// ASCII; for example the text abc becomes the bytes 97 98 99 and the string YWJj.
        /// </summary>
        public string EncodedRequestString() {
		    String requestString = RequestString();
            byte[] bytes = Encoding.UTF8.GetBytes (requestString);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Chooses the login flow in a fixed order. A valid session gives an automatic ZAT login;
        /// otherwise the profile's idpCode picks device login for device or guest accounts, then
        /// Obnenix, then Facebook, each as a manual login. Any other code, Google included, returns
        /// null. A null or invalid profile returns null even when the session data is valid,
        /// because that check comes first.
        /// </summary>
        public static KGSessionRequest LoginRequest(KGIdpProfile account, KGSessionData authData) {
		    if( account == null || !account.IsValid() )
			    return null;

            if (authData != null && authData.IsValid()) {
	            return ZATLoginRequest(authData, true);
		    }

            if (account.idpCode.Equals(KGIdpProfile.NZIdpCode.Device) || account.idpCode.Equals(KGIdpCode.Guest)) {
		        // deviceIdLogin
		        return DeviceLoginRequest(account, false);
	        }

            if (account.idpCode.Equals(KGIdpCode.Obnenix)) {
		        return ObnenixLoginRequest(account, false);
		    }

            if (account.idpCode.Equals(KGIdpCode.Facebook)) {
			    return FacebookLoginRequest(account, false);
		    }


            return null;
	    }

        /// <summary>
        /// Logs in again with a stored session: the player id and access token from authData go in
        /// with the app configuration and device info, and loginType records whether the caller
        /// marked this login as automatic.
        /// </summary>
        public static KGSessionRequest ZATLoginRequest(KGSessionData authData, bool autoLogin) {
		    try {
                if (authData == null || !authData.IsValid())
			        return null;

                // request
                string         uri = "auth://v3/zat/login";
                string  openApiUrl = "/service/v3/zat/login";

                // Dictionary.Add throws on a repeated key, and the catch below turns that into a
                // null request, so each key may appear only once per request.
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add (keyAppId, NZCore.instance.configuration.appId);
                header.Add (keyAppSecret, NZCore.instance.configuration.appSecret);
                header.Add (keyPlayerId, authData.playerId);
                header.Add (keyZAT, authData.zinnyAccessToken);
                header.Add (keyDeviceId, NZSystemInternal.instance.deviceId);
                header.Add (keyCountry, NZSystemInternal.instance.countryCode);
                header.Add (keyLanguage, NZSystemInternal.instance.languageCode);
                header.Add (keyAppVer, NZCore.instance.configuration.appVersion);
                header.Add (keySdkVer, NZUnity.sdkVersion);
                header.Add (keyOS, NZSystemInternal.instance.os);
                header.Add (keyMarket, NZCore.instance.configuration.market);
                header.Add (keyTelecom, NZSystemInternal.instance.telecom);
                header.Add (keyDeviceModel, NZSystemInternal.instance.deviceModel);
                header.Add (keyOSVer, NZSystemInternal.instance.osVersion);
                header.Add (keyNetwork, NZSystemInternal.instance.networkType);
                // Example: autoLogin true sends loginType auto and false sends manual;
                // LoginRequest passes true here.
                header.Add (keyLoginType, autoLogin ? keyLoginType_Auto : keyLoginType_Manual);

		        return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }
	    }

	    /// <summary>
	    /// Logs in by device: the profile's userId is sent under the deviceId key, and the system
	    /// serial number is added, which the ZAT login does not send.
	    /// </summary>
	    public static KGSessionRequest DeviceLoginRequest(KGIdpProfile account, bool autoLogin) {
		    try {
                if (account == null || !account.IsValid())
			        return null;

                    //request
                string        uri = "auth://v3/auth/loginZinnyDevice3";
                string openApiUrl = "/service/v3/auth/loginDevice";

                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add (keyAppId, NZCore.instance.configuration.appId);
                header.Add (keyAppSecret, NZCore.instance.configuration.appSecret);
                // The device id comes from the profile, not from NZSystemInternal, so the
                // profile's id is what identifies the device account.
                header.Add (keyDeviceId, account.userId);
                header.Add (keySerialNo, NZSystemInternal.instance.serialNo);
                header.Add (keyAccessToken, account.accessToken);
                header.Add (keyCountry, NZSystemInternal.instance.countryCode);
                header.Add (keyLanguage, NZSystemInternal.instance.languageCode);
                header.Add (keyAppVer, NZCore.instance.configuration.appVersion);
                header.Add (keySdkVer, NZUnity.sdkVersion);
                header.Add (keyOS, NZSystemInternal.instance.os);
                header.Add (keyMarket, NZCore.instance.configuration.market);
                header.Add (keyTelecom, NZSystemInternal.instance.telecom);
                header.Add (keyDeviceModel, NZSystemInternal.instance.deviceModel);
                header.Add (keyOSVer, NZSystemInternal.instance.osVersion);
                header.Add (keyNetwork, NZSystemInternal.instance.networkType);
                header.Add (keyLoginType, autoLogin ? keyLoginType_Auto : keyLoginType_Manual);

		        return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }
	    }

	    /// <summary>
	    /// Logs in with a Facebook profile: the provider user id goes under idpId and its token
	    /// under accessToken, while deviceId comes from the system info.
	    /// </summary>
	    public static KGSessionRequest FacebookLoginRequest(KGIdpProfile account, bool autoLogin) {
		    try {
                if( account == null || !account.IsValid() )
			        return null;

                    //request
                string        uri = "auth://v3/auth/loginFacebook";
                string openApiUrl = "/service/v3/auth/loginFacebook";

                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add (keyAppId, NZCore.instance.configuration.appId);
                header.Add (keyAppSecret, NZCore.instance.configuration.appSecret);
                header.Add (keyIdpId, account.userId);
                header.Add (keyDeviceId, NZSystemInternal.instance.deviceId);
                header.Add (keyAccessToken, account.accessToken);
                header.Add (keyCountry, NZSystemInternal.instance.countryCode);
                header.Add (keyLanguage, NZSystemInternal.instance.languageCode);
                header.Add (keyAppVer, NZCore.instance.configuration.appVersion);
                header.Add (keySdkVer, NZUnity.sdkVersion);
                header.Add (keyOS, NZSystemInternal.instance.os);
                header.Add (keyMarket, NZCore.instance.configuration.market);
                header.Add (keyTelecom, NZSystemInternal.instance.telecom);
                // The device model here is read from KGSystem rather than NZSystemInternal, as in
                // ObnenixLoginRequest.
                header.Add (keyDeviceModel, KGSystem.deviceModel);
                header.Add (keyOSVer, NZSystemInternal.instance.osVersion);
                header.Add (keyNetwork, NZSystemInternal.instance.networkType);
                header.Add (keyLoginType, autoLogin ? keyLoginType_Auto : keyLoginType_Manual);

		        return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }
	    }

	    /// <summary>
	    /// Sends the same fields as FacebookLoginRequest plus the system serial number, to the
	    /// Obnenix login endpoints.
	    /// </summary>
	    public static KGSessionRequest ObnenixLoginRequest(KGIdpProfile account, bool autoLogin) {
		    try {
                if (account == null || !account.IsValid())
			        return null;

                    //request
                string        uri = "auth://v3/auth/loginObnenix";
                string openApiUrl = "/service/v3/auth/loginObnenix";

                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add (keyAppId, NZCore.instance.configuration.appId);
                header.Add (keyAppSecret, NZCore.instance.configuration.appSecret);
                header.Add (keyIdpId, account.userId);
                header.Add (keyDeviceId, NZSystemInternal.instance.deviceId);
                header.Add (keySerialNo, NZSystemInternal.instance.serialNo);
                header.Add (keyAccessToken, account.accessToken);
                header.Add (keyCountry, NZSystemInternal.instance.countryCode);
                header.Add (keyLanguage, NZSystemInternal.instance.languageCode);
                header.Add (keyAppVer, NZCore.instance.configuration.appVersion);
                header.Add (keySdkVer, NZUnity.sdkVersion);
                header.Add (keyOS, NZSystemInternal.instance.os);
                header.Add (keyMarket, NZCore.instance.configuration.market);
                header.Add (keyTelecom, NZSystemInternal.instance.telecom);
                header.Add (keyDeviceModel, KGSystem.deviceModel);
                header.Add (keyOSVer, NZSystemInternal.instance.osVersion);
                header.Add (keyNetwork, NZSystemInternal.instance.networkType);
                header.Add (keyLoginType, autoLogin ? keyLoginType_Auto : keyLoginType_Manual);

		        return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }
	    }

        /// <summary>
        /// Ends the session named by authData with a shorter set of fields than login: no country,
        /// language, telecom, device model, OS version, network or login type, and deviceId is
        /// taken from KGSystem.
        /// </summary>
        public static KGSessionRequest ZATLogoutRequest(KGSessionData authData) {
            try {
                if (authData == null || !authData.IsValid())
                    return null;

                // request uri
                string        uri = "auth://v3/zat/logout";
                string openApiUrl = "/service/v3/zat/logout";

                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add (keyAppId, NZCore.instance.configuration.appId);
                header.Add (keyAppSecret, NZCore.instance.configuration.appSecret);
                header.Add (keyPlayerId, authData.playerId);
                header.Add (keyAppVer, NZCore.instance.configuration.appVersion);
                header.Add (keySdkVer, NZUnity.sdkVersion);
                header.Add (keyOS, NZSystemInternal.instance.os);
                header.Add (keyMarket, NZCore.instance.configuration.market);
                header.Add (keyDeviceId, KGSystem.deviceId);
                header.Add (keyZAT, authData.zinnyAccessToken);

                return new KGSessionRequest(uri, openApiUrl, header);
            } catch (Exception e) {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// Asks the profile service to mark the player for removal; only the app id and player id
        /// are sent, without the app secret or token.
        /// </summary>
        public static KGSessionRequest UnregisterRequest( KGSessionData authData ) 
        {
            try {
                if (authData == null || !authData.IsValid())
                    return null;

                // request uri
                string        uri = "profile://v2/player/waitForRemove";
                string openApiUrl = "/service/v3/player/waitForRemove";

                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add (keyAppId, NZCore.instance.configuration.appId);
                header.Add (keyPlayerId, authData.playerId);

                return new KGSessionRequest(uri, openApiUrl, header);
            }catch(Exception e) {
                KGDebug.Exception(e);
                return null;
            }
        }

	    /// <summary>
	    /// Asks for a new access token: the current token goes under zat, together with the player
	    /// id and the device id from NZSystemInternal.
	    /// </summary>
	    public static KGSessionRequest ZATRefreshRequest(KGSessionData authData) {
            try {
                if (authData == null || !authData.IsValid())
                    return null;

                // request
                string        uri = "auth://v3/zat/refreshToken";
                string openApiUrl = "/service/v3/zat/refresh";

                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add (keyAppId, NZCore.instance.configuration.appId);
                header.Add (keyAppSecret, NZCore.instance.configuration.appSecret);
                header.Add (keyAppVer, NZCore.instance.configuration.appVersion);
                header.Add (keySdkVer, NZUnity.sdkVersion);
                header.Add (keyOS, NZSystemInternal.instance.os);
                header.Add (keyMarket, NZCore.instance.configuration.market);
                header.Add (keyDeviceId, NZSystemInternal.instance.deviceId);
                header.Add (keyPlayerId, authData.playerId);
                header.Add (keyZAT, authData.zinnyAccessToken);

                return new KGSessionRequest(uri, openApiUrl, header);
            } catch(Exception e) {
                KGDebug.Exception(e);
                return null;
            }
	    }

	    /// <summary>
	    /// Needs no session or profile and sends only app credentials and system identifiers. It
	    /// has no early null return, so it yields null only through the catch block.
	    /// </summary>
	    public static KGSessionRequest CreateTokenRequest() {
		    try {
                // request uri
                string uri = "auth://v3/zd3/createToken";
                string openApiUrl = "";

                //request header
                Dictionary<string, object> header = new Dictionary<string, object> ();
                header.Add(keyAppId, NZCore.instance.configuration.appId);
                header.Add (keyAppSecret, NZCore.instance.configuration.appSecret);
                header.Add (keyOS, NZSystemInternal.instance.os);
                header.Add (keyOSVer, NZSystemInternal.instance.osVersion);
                header.Add (keySerialNo, NZSystemInternal.instance.serialNo);
                header.Add (keyDeviceId, NZSystemInternal.instance.deviceId);

                return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }
	    }

        /// <summary>
        /// Maps an idp code to the last path segment of the connect endpoint. Only Google and
        /// Facebook are matched, and every other code, unknown ones included, falls through to
        /// connectObnenix.
        /// </summary>
        private static string ConnectIdpUrl(string idpCode)
        {
            if (idpCode.Equals(KGIdpCode.Google))
                return "connectGoogle";
            else if (idpCode.Equals(KGIdpCode.Facebook))
                return "connectFacebook";
            else
                return "connectObnenix";
        }

	    /// <summary>
	    /// Links another provider account using the new profile. The uri ends in the lowercased
	    /// idpCode, while the open API path uses ConnectIdpUrl; if the code were the text Facebook,
	    /// the uri would end in connect/facebook and the path in account/connectFacebook. A null
	    /// profile throws inside the try, so the method logs it and returns null.
	    /// </summary>
	    public static KGSessionRequest ConnectRequest(KGIdpProfile afterProfile) {
		    try {
                string        uri = "auth://v3/connect/" + afterProfile.idpCode.ToLower();
                string openApiUrl = "/service/v3/account/" + ConnectIdpUrl(afterProfile.idpCode);

                // request header
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add(keyAppId, NZCore.instance.configuration.appId);
                header.Add(keyAppSecret, NZCore.instance.configuration.appSecret);
                header.Add(keyIdpId, afterProfile.userId);
                header.Add(keyAccessToken, afterProfile.accessToken);
                header.Add(keyDeviceId, NZSystemInternal.instance.deviceId);

                return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }
        }

		/// <summary>
		/// Requests the signed-in player's own profile and names six fields to return, where the
		/// list requests below ask for two or three. authData is read without a validity check; a
		/// null value throws inside the try, so the method logs it and returns null.
		/// </summary>
		public static KGSessionRequest LocalPlayerRequest(KGSessionData authData) 
		{
		    try {
                // request uri
                string        uri = "profile://v2/player/getLocal";
                string openApiUrl = "/service/v3/player/getLocal";

                // fields
                List<string> fields = new List<string>();
                fields.Add("playerId");
                fields.Add("customProperty");
                fields.Add("pushOption");
                fields.Add("secureProperty");
                fields.Add("agreement");
                fields.Add("memberKey");

                // request header
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add(keyAppId, NZCore.instance.configuration.appId);
                header.Add(keyPlayerId, authData.playerId);
                header.Add( keyFields, fields );


                return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }			
		}
		
		/// <summary>
		/// Loads several players by player id, asking only for playerId and customProperty; a null
		/// or empty list returns null before any request is built.
		/// </summary>
		public static KGSessionRequest LoadPlayersRequest(List<string> playerIds) 
		{
		    try {
                if (playerIds == null || playerIds.Count == 0)
                    return null;

                // request uri
                string        uri = "profile://v2/player/getList";
                string openApiUrl = "/service/v3/player/getList";

                // fields
                List<string> fields = new List<string>();
                fields.Add("playerId");
                fields.Add("customProperty");

                // request header
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add(keyAppId, NZCore.instance.configuration.appId);
                header.Add(keyPlayerIds, playerIds);
                header.Add(keyFields, fields);

                // fillInOnline is added with value true only when the current infodesk sets
                // usePlayerOnline; when that is off the key is absent rather than sent as false.
                if( NZInfodesk.currentInfodesk.usePlayerOnline )
                    header.Add (keyFillOnline, true);

                return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
                return null;
		    }
		}		

		/// <summary>
		/// Loads players by their provider user ids for one idp code. Both the code and the id list
		/// must be non-empty, and idpId is returned along with playerId and customProperty.
		/// </summary>
		public static KGSessionRequest LoadPlayersWithIdpIdsRequest(string idpCode, List<string> idpIds) 
		{
		    try {
                if (string.IsNullOrEmpty(idpCode))
                    return null;

                if (idpIds == null || idpIds.Count == 0)
                    return null;

                // request uri
                string        uri = "profile://v2/player/getListWithIdpId";
                string openApiUrl = "/service/v3/player/getListWithIdpId";

                // fields
                List<string> fields = new List<string>();
                fields.Add("playerId");
                fields.Add("customProperty");
                fields.Add("idpId");

                // request header
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add(keyAppId, NZCore.instance.configuration.appId);

                // The code obnenix is sent as a different fixed idp code, and every other code
                // passes through unchanged; the string comparison is exact and case-sensitive, so
                // only the lowercase text obnenix is replaced.
                if( idpCode.Equals("obnenix") ) 
                    header.Add(keyIdpCode, "kakaocapri");
                else 
                    header.Add(keyIdpCode, idpCode);

                header.Add(keyIdpIds, idpIds);
                header.Add(keyFields, fields);

                // Same online flag rule as in LoadPlayersRequest.
                if( NZInfodesk.currentInfodesk.usePlayerOnline )
                    header.Add (keyFillOnline, true);

                return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
                return null;
		    }
		}


		/// <summary>
		/// Sends the whole customProperties dictionary under customProperty in a player update; a
		/// null dictionary returns null, while an empty one still builds a request.
		/// </summary>
		public static KGSessionRequest SaveCustomPropertiesRequest( KGSessionData authData, Dictionary<string, string> customProperties)
		{
		    try {
                if (authData == null || !authData.IsValid())
                    return null;

                if (customProperties == null)
                    return null;

                // request uri
                string        uri = "profile://v2/player/update";
                string openApiUrl = "/service/v3/player/update";

                // request header
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add(keyAppId, NZCore.instance.configuration.appId);
                header.Add(keyPlayerId, authData.playerId);
                header.Add(keyCustomProperty, customProperties);

                return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }			
		}
		
		/// <summary>
		/// Uses the same player update endpoints as SaveCustomPropertiesRequest but sends lang
		/// instead of customProperty. languageCode itself is not checked, so a null or empty code
		/// still produces a request.
		/// </summary>
		public static KGSessionRequest SetLanguageCodeRequest(KGSessionData authData, string languageCode) 
		{
		    try {
                if (authData == null || !authData.IsValid())
                    return null;

                // request uri
                string        uri = "profile://v2/player/update";
                string openApiUrl = "/service/v3/player/update";

                // request header
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add(keyAppId, NZCore.instance.configuration.appId);
                header.Add(keyPlayerId, authData.playerId);
                header.Add(keyLanguageCode, languageCode);

                
                return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }			
		}

	    /// <summary>
	    /// Sends the agreements dictionary under agreement to the setAgreement endpoints; a null
	    /// dictionary or an invalid session returns null, while an empty dictionary is still sent.
	    /// </summary>
	    public static KGSessionRequest SaveAgreementRequest(KGSessionData authData, Dictionary<string, object> agreements )
	    {
		    try {
                if (authData == null || !authData.IsValid())
                    return null;

                if (agreements == null)
                    return null;

                // request uri
                string        uri = "profile://v2/player/setAgreement";
                string openApiUrl = "/service/v3/player/setAgreement";

                // request header
                Dictionary<string, object> header = new Dictionary<string, object>();
                header.Add(keyAppId, NZCore.instance.configuration.appId);
                header.Add(keyPlayerId, authData.playerId);
                header.Add(keyAgreement, agreements);

                return new KGSessionRequest(uri, openApiUrl, header);
		    } catch(Exception e) {
                KGDebug.Exception(e);
			    return null;
		    }			
	    }
    }
}
