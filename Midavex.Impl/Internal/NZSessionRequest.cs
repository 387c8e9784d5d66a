/*
 * Builds the request objects that the client sends to the NZ server, one static factory per server
 * call. Each factory collects app settings from NZCore.instance.configuration, device and locale
 * values from NZSystemInternal.instance or KGSystem, and a player id from the session, the local
 * player or the arguments. It puts them into a body dictionary under the private key constants,
 * then wraps the body and two path strings in a new instance whose header starts empty. Apart from
 * LoginRequest and the message wrappers, which delegate to other factories, each factory catches
 * any exception, logs it through KGDebug.Exception and returns null; a failed input check also
 * returns null. A transaction number can be stored in the header. RequestString and
 * EncodedRequestString turn the request into a three-element JSON array, the second also UTF-8
 * encoded and then Base64 encoded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Midavex.Base;

namespace Midavex.Impl.Internal
{
    /// <summary>
    /// NZ 서버와 통신할 때 사용하는 요청
    /// </summary>
    public sealed class NZSessionRequest
    {
        /// <summary>
        /// txNo 정보 key
        /// </summary>
        private static readonly string keyTransactionNo = "txNo";

        /// <summary>
        /// S/N 정보
        /// </summary>
        private static readonly string keySerialNo = "serialNo";

        /// <summary>
        /// obnenix, facebook 등의 인증 id 정보 key
        /// </summary>
        private static readonly string keyIdpId = "idpId";

        /// <summary>
        /// obnenix, facebook accessToken 정보 key
        /// </summary>
        private static readonly string keyAccessToken = "accessToken";

        /// <summary>
        /// zat 정보 key
        /// </summary>
        private static readonly string keyZAT = "zat";

        /// <summary>
        /// 로그인 유형 key
        /// </summary>
        private static readonly string keyLoginType = "loginType";

        /// <summary>
        /// auto 정보
        /// </summary>
        private static readonly string keyLoginType_Auto = "auto";

        /// <summary>
        /// manual 정보
        /// </summary>
        private static readonly string keyLoginType_Manual = "manual";

        /// <summary>
        /// app id 정보 key
        /// </summary>
        private static readonly string keyAppId = "appId";

        /// <summary>
        /// app secret 정보 key
        /// </summary>
        private static readonly string keyAppSecret = "appSecret";

        /// <summary>
        /// app version 정보 key
        /// </summary>
        private static readonly string keyAppVer = "appVer";

        /// <summary>
        /// sdk version 정보 key
        /// </summary>
        private static readonly string keySdkVer = "sdkVer";

        /// <summary>
        /// OS key
        /// </summary>
        private static readonly string keyOS = "os";

        /// <summary>
        /// market 정보 key
        /// </summary>
        private static readonly string keyMarket = "market";

        /// <summary>
        /// 언어코드 정보 key
        /// </summary>
        private static readonly string keyLanguage = "lang";

        /// <summary>
        /// 국가코드 정보 key
        /// </summary>
        private static readonly string keyCountry = "country";

        /// <summary>
        /// device 아이디 정보 key
        /// </summary>
        private static readonly string keyDeviceId = "deviceId";

        /// <summary>
        /// 통신사(KT/SK/Lguplus) 정보 key
        /// </summary>
        private static readonly string keyTelecom = "telecom";

        /// <summary>
        /// device model 정보 key
        /// </summary>
        private static readonly string keyDeviceModel = "deviceModel";

        /// <summary>
        /// OS version 정보 key
        /// </summary>
        private static readonly string keyOSVer = "osVer";

        /// <summary>
        /// 네트워크(wifi, lte, 3g) 정보 key
        /// </summary>
        private static readonly string keyNetwork = "network";

        /// <summary>
        /// player id 정보 Key
        /// </summary>
        private static readonly string keyPlayerId = "playerId";

        /// <summary>
        /// 쿠폰코드 정보 Key
        /// </summary>
        private static readonly string keyCouponCode = "couponCode";

        /// <summary>
        /// 디바이스닉네임 정보 Key
        /// </summary>
        private static readonly string keyDeviceNick = "deviceNick";

        /// <summary>
        /// 수정 유저 아이디 정보 Key
        /// </summary>
        private static readonly string keyModUser = "modUser";

        /// <summary>
        /// 플러스친구 아이디 정보 Key
        /// </summary>
        private static readonly string keyPlusFriendId = "plusFriendId";

        /// <summary>
        /// 월드아이디 정보 Key
        /// </summary>
        private static readonly string keyWorldId = "worldId";

        /// <summary>
        /// 길드아이디 정보 Key
        /// </summary>
        private static readonly string keyGuildId = "guildId";

        /// <summary>
        /// 템플릿아이디 Key
        /// </summary>
        private static readonly string keyTemplateId = "templateId";

        /// <summary>
        /// 추가정보 Key
        /// </summary>
        private static readonly string keyExtra = "extra";

        /// <summary>
        /// 발신자 Key
        /// </summary>
        private static readonly string keySenderPlayerId = "senderPlayerId";

        /// <summary>
        /// 수신자 타입 Key
        /// </summary>
        private static readonly string keyReceiverIdType = "receiverIdType";

        /// <summary>
        /// 템플릿버젼 Key
        /// </summary>
        private static readonly string keyTemplateVer = "templateVer";

        /// <summary>
        /// 템플릿 인자 Key
        /// </summary>
        private static readonly string keyTemplateArgs = "templateArgs";

        /// <summary>
        /// 링크버젼 Key
        /// </summary>
        private static readonly string keyLinkVersion = "linkVersion";

        /// <summary>
        /// 추천유저수 Key
        /// </summary>
        private static readonly string keyRecommendLimit = "recommendLimit";

        /// <summary>
        /// 시작위치 Key
        /// </summary>
        private static readonly string keyOffset = "offset";

        /// <summary>
        /// 개수 Key
        /// </summary>
        private static readonly string keyLimit = "limit";

        /// <summary>
        /// userId Key
        /// </summary>
        private static readonly string keyUserId = "userId";

        /// <summary>
        /// Keys used by the invitation requests. keyInvitationEventId carries the event id in the
        /// record and message requests. keyReceiverMemberKey and keyImpressionId carry values
        /// copied from the "memberKey" and "impressionId" entries of the profile dictionary passed
        /// to SendInvitationMessageRequest.
        /// </summary>
        private static readonly string keyInvitationEventId = "invitationEventId";
        private static readonly string keyReceiverMemberKey = "receiverMemberKey";
        private static readonly string keyImpressionId = "impressionId";

        /// <summary>
        /// 리더보드아이디 Key
        /// </summary>
        private static readonly string keyLeaderboardId = "leaderboardId";

        /// <summary>
        /// 점수 Key
        /// </summary>
        private static readonly string keyScore = "score";

        /// <summary>
        /// 증가값 Key
        /// </summary>
        private static readonly string keyDelta = "delta";

        /// <summary>
        /// 속성값 Key
        /// </summary>
        private static readonly string keyProperty = "property";

        /// <summary>
        /// 시즌번호 Key
        /// </summary>
        private static readonly string keySeasonSeq = "seasonSeq";

        /// <summary>
        /// 시작랭킹 Key
        /// </summary>
        private static readonly string keyBeginRanking = "fromRank";

        /// <summary>
        /// 끝랭킹 Key
        /// </summary>
        private static readonly string keyEndRanking = "toRank";

        /// <summary>
        /// 로그코드 Key
        /// </summary>
        private static readonly string keyCode = "code";

        /// <summary>
        /// 태그1 Key
        /// </summary>
        private static readonly string keyTag1 = "tag1";

        /// <summary>
        /// 태그2 Key
        /// </summary>
        private static readonly string keyTag2 = "tag2";

        /// <summary>
        /// log 정보 Key
        /// </summary>
        private static readonly string keyLogBody = "logBody";

        /// <summary>
        /// 이벤트아이디 Key
        /// </summary>
        private static readonly string keyEventId = "eventId";

        /// <summary>
        /// 이벤트데이터 Key
        /// </summary>
        private static readonly string keyEventData = "eventData";

        /// <summary>
        /// 수신자 Key
        /// </summary>
        private static readonly string keyReceiverId = "receiverId";

        /// <summary>
        /// 메시지아이디 Key
        /// </summary>
        private static readonly string keyMessageIds = "messageIds";

        /// <summary>
        /// 메시지박스 Key
        /// </summary>
        private static readonly string keyMessageBoxId = "messageBoxId";

        /// <summary>
        /// 요청갯수 Key
        /// </summary>
        private static readonly string keyCount = "count";

        /// <summary>
        /// 페이지키 Key
        /// </summary>
        private static readonly string keyNextPageKey = "nextPageKey";

        /// <summary>
        /// 상태 Key
        /// </summary>
        private static readonly string keyStates = "states";

        /// <summary>
        /// sequnce Key
        /// </summary>
        private static readonly string keySequence = "seq";

        /// <summary>
        /// heartbeatInterval Key
        /// </summary>
        private static readonly string keyHeartbeatInterval = "heartbeatIntervals";

        /// <summary>
        /// 필드 Key
        /// </summary>
        private static readonly string keyFields = "fields";

        /// <summary>
        /// 플레이어아이디리스트 Key
        /// </summary>
        private static readonly string keyPlayerIds = "playerIds";

        /// <summary>
        /// 아이디제공자 Key
        /// </summary>
        private static readonly string keyIdpCode = "idpCode";

        /// <summary>
        /// 아이디셋 Key
        /// </summary>
        private static readonly string keyIdpIds = "idpIds";

        /// <summary>
        /// 추가정보 Key
        /// </summary>
        private static readonly string keyCustomProperty = "customProperty";

        /// <summary>
        /// 약관 Key
        /// </summary>
        private static readonly string keyAgreement = "agreement";

        /// <summary>
        /// 언어코드 Key
        /// </summary>
        private static readonly string keyLanguageCode = "lang";

        /// <summary>
        /// Only LoadPlayersRequest and LoadPlayersWithIdpIdsRequest write this key, always with the
        /// value true and only when NZInfodesk.currentInfodesk.usePlayerOnline is set. Otherwise
        /// the key is left out of the body entirely rather than sent as false.
        /// </summary>
        private static readonly string keyFillOnline = "fillInOnline";

        /// <summary>
        /// Title and text keys used only by PushRequest. Their values are passed through unchecked,
        /// so a null title or message goes into the body as a null value.
        /// </summary>
        private static readonly string keyContentTitle = "contentTitle";
        private static readonly string keyContentText = "contentText";

        /// <summary>
        /// 요청 주소
        /// </summary>
        private string _uri;
        /// <summary>
        /// Read-only, with no setter: a constructor sets the value once and it cannot change
        /// afterwards. ToString reads it through this property, and RequestString reads the backing
        /// field directly.
        /// </summary>
        public string uri
        {
            get
            {
                return _uri;
            }
        }

        /// <summary>
        /// 요청 주소
        /// </summary>
        private string _openUri;
        /// <summary>
        /// The second path string stored next to uri. RequestString, EncodedRequestString and
        /// ToString do not include it, so this getter is the only way to read it.
        /// </summary>
        public string openUri
        {
            get
            {
                return _openUri;
            }
        }

        /// <summary>
        /// 요청 헤더 정보
        /// </summary>
        private Dictionary<string, object> _header;
        /// <summary>
        /// Returns the live dictionary, not a copy, so entries a caller adds or removes through it
        /// change what RequestString and ToString later serialize. It is null only when the
        /// four-argument constructor was given null, and the transactionNo setter replaces a null
        /// header with a new dictionary.
        /// </summary>
        public Dictionary<string, object> header
        {
            get
            {
                return _header;
            }
        }

        /// <summary>
        /// 요청 바디 정보
        /// </summary>
        private Dictionary<string, object> _body;
        /// <summary>
        /// Returns the body dictionary that the factory built, without copying it. Changes made
        /// through this getter are therefore seen by RequestString, EncodedRequestString and
        /// ToString.
        /// </summary>
        public Dictionary<string, object> body
        {
            get
            {
                return _body;
            }
        }

        /// <summary>
        /// txNo
        /// </summary>
        public int transactionNo
        {
            // Reads the "txNo" entry and unboxes it with an int cast, so the stored object must be
            // a boxed int. A boxed long or a string stored under that key throws
            // InvalidCastException instead of being converted. A missing header or a missing entry
            // both give 0, so 0 cannot be told apart from a value that was never set.
            get
            {
                if (_header != null && _header.ContainsKey(keyTransactionNo)) // TX_NO는 INT 형태여야 함.
                    return (int) _header[keyTransactionNo];
                else
                    return 0;
            }
            // Creates the header on demand, so the setter also works after the four-argument
            // constructor received null. The remove-then-assign sequence leaves exactly one "txNo"
            // entry, holding the new value as a boxed int, which is the type the getter's cast
            // expects.
            set
            {
                if (_header == null) _header = new Dictionary<string, object>();
                if (_header.ContainsKey(keyTransactionNo))
                    _header.Remove(keyTransactionNo);
                _header[keyTransactionNo] = value;
            }
        }

        /// <summary>
        /// Produces brace-wrapped text with "uri", "header" and "body" members, serializing header
        /// and body with KGJson.ObjectToJson. Its shape differs from RequestString, which produces
        /// a positional array rather than named members, so the two strings are not
        /// interchangeable.
        /// </summary>
        public override string ToString()
        {
            return '{' + string.Format("\"uri\":\"{0}\",\"header\":{1},\"body\":{2}",
                this.uri,
                KGJson.ObjectToJson(this.header),
                KGJson.ObjectToJson(this.body)
            ) + '}';
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="uri">서버로 보낼 uri 정보</param>
        /// <param name="header">header 정보</param>
        /// <param name="body">body 정보</param>
        internal NZSessionRequest(string uri, string openUri, Dictionary<string, object> header, Dictionary<string, object> body)
        {
            // Stores the given references directly and checks neither argument. Header and body
            // are not copied, so the caller and this instance share the same dictionaries, and a
            // null header is tolerated by transactionNo.
            this._uri = uri;
            this._openUri = openUri;
            this._header = header;
            this._body = body;
        }

        /// <summary>
        /// Each factory that builds a request ends by calling this constructor. It always starts
        /// with a fresh empty header, so transactionNo reads 0 until the setter runs, and it keeps
        /// the factory's body reference as is.
        /// </summary>
        internal NZSessionRequest(string uri, string openUri, Dictionary<string, object> body)
        {
            this._uri = uri;
            this._openUri = openUri;
            this._header = new Dictionary<string, object>();
            this._body = body;
        }

        /// <summary>
        /// 서버 전송을 위한 문자열 생성
        /// </summary>
        /// <returns>문자열</returns>
        public string RequestString()
        {
            // The payload is a three-element array in fixed order: position 0 holds _uri, position
            // 1 the header dictionary and position 2 the body dictionary. Elements are identified
            // only by position, so adding or reordering elements changes the produced string. Null
            // fields are added as null elements.
            List<object> list = new List<object>();
            list.Add(this._uri); //uri
            list.Add(this._header); //header
            list.Add(this._body); //body

            // KGJson.ObjectToJson serializes the whole list in one pass, including nested
            // dictionaries and lists held in the body, such as the states list, player id lists or
            // template argument dictionaries.
            return KGJson.ObjectToJson(list);
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes of RequestString. Base64 turns each group of up to 3 bytes
        /// into 4 characters, so a 10-byte JSON string becomes 16 characters: four groups, the last
        /// holding one byte and padded with "==". Non-ASCII characters in values take 2 to 4 UTF-8
        /// bytes each before encoding.
        /// </summary>
        public string EncodedRequestString()
        {
            string requestJsonStr = RequestString();
            byte[] encoding = Encoding.UTF8.GetBytes(requestJsonStr);
            return Convert.ToBase64String(encoding);
        }

        /// <summary>
        /// 로그인 요청을 하기 위한 인스턴스를 생성하는 함수
        ///
        /// 유효한 세션 정보가 있으면 ZAT 로그인, 없으면 계정의 IDP 유형에 따라 로그인 요청.
        /// </summary>
        /// <returns>로그인 정보</returns>
        public static NZSessionRequest LoginRequest(KGIdpProfile account, KGSessionData authData)
        {
            // With a null account, or one that fails IsValid, there is nothing to log in with, so
            // null is returned before the session data is examined. This method has no try/catch
            // of its own, but each factory it delegates to catches its own exceptions and returns
            // null.
            if (account == null || !account.IsValid())
                return null;

            // A session that passes IsValidDate takes priority over the account's provider. The
            // request then becomes a ZAT login marked automatic (loginType "auto"), whatever
            // idpCode the account has.
            if (authData != null && authData.IsValidDate())
            {
                return ZATLoginRequest(authData, true);
            }
            else
            {
                // Guest 타입 로그인일때, Device Login 처리.
                if (account.idpCode.Equals(KGIdpProfile.NZIdpCode.Device) || account.idpCode.Equals(KGIdpCode.Guest))
                {
                    // Device and Guest codes both map to the device login. This branch and the two
                    // below pass autoLogin false, so they send loginType "manual"; they run only
                    // when no session passed IsValidDate.
                    return DeviceLoginRequest(account, false);
                }
                else if (account.idpCode.Equals(KGIdpCode.Obnenix))
                {
                    return ObnenixLoginRequest(account, false);
                }
                else if (account.idpCode.Equals(KGIdpCode.Facebook))
                {
                    return FacebookLoginRequest(account, false);
                }
            }
            // Reached when the account's idpCode matches none of Device, Guest, Obnenix or
            // Facebook. The caller gets null, the same result as for an invalid account, and
            // nothing is logged.
            return null;
        }

        public static NZSessionRequest ZATLoginRequest(KGSessionData authData, bool autoLogin)
        {
            try
            {
                // Uses the date-based IsValidDate check, whereas the logout, refresh, unregister
                // and heartbeat factories call only IsValid. A session failing IsValidDate yields
                // null here.
                if (authData == null || !authData.IsValidDate()) return null;
                string openUri = "auth://v3/zat/login";
                string uri = "v3/zat/login";
                // The body combines app credentials from NZCore.instance.configuration, the player
                // id and access token from authData, and device, locale and network values from
                // NZSystemInternal.instance. Dictionary.Add throws on a repeated key, and any
                // exception, for example from a null NZCore.instance, is caught below and becomes
                // a null result.
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppSecret, NZCore.instance.configuration.appSecret);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                body.Add(NZSessionRequest.keyZAT, authData.zinnyAccessToken);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                body.Add(NZSessionRequest.keyCountry, NZSystemInternal.instance.countryCode);
                body.Add(NZSessionRequest.keyLanguage, NZSystemInternal.instance.languageCode);
                body.Add(NZSessionRequest.keyAppVer, NZCore.instance.configuration.appVersion);
                body.Add(NZSessionRequest.keySdkVer, NZUnity.sdkVersion);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyTelecom, NZSystemInternal.instance.telecom);
                body.Add(NZSessionRequest.keyDeviceModel, NZSystemInternal.instance.deviceModel);
                body.Add(NZSessionRequest.keyOSVer, NZSystemInternal.instance.osVersion);
                body.Add(NZSessionRequest.keyNetwork, NZSystemInternal.instance.networkType);
                // The flag picks one of two fixed strings: true gives "auto", false gives
                // "manual". LoginRequest passes true for this ZAT login and false for the provider
                // logins it calls.
                body.Add(NZSessionRequest.keyLoginType, autoLogin ? NZSessionRequest.keyLoginType_Auto : NZSessionRequest.keyLoginType_Manual);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers see only null and must treat
                // it as "request could not be built". Every factory below follows the same catch
                // pattern.
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest DeviceLoginRequest(KGIdpProfile account, bool autoLogin)
        {
            try
            {
                if (account == null || !account.IsValid()) return null;
                string openUri = "auth://v3/auth/loginZinnyDevice3";
                string uri = "v3/auth/loginDevice";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppSecret, NZCore.instance.configuration.appSecret);
                // Unlike the other logins, deviceId is filled from account.userId rather than
                // NZSystemInternal.instance.deviceId. The device serial number and the account's
                // access token are sent with it.
                body.Add(NZSessionRequest.keyDeviceId, account.userId);
                body.Add(NZSessionRequest.keySerialNo, NZSystemInternal.instance.serialNo); // S/N
                body.Add(NZSessionRequest.keyAccessToken, account.accessToken);
                body.Add(NZSessionRequest.keyCountry, NZSystemInternal.instance.countryCode);
                body.Add(NZSessionRequest.keyLanguage, NZSystemInternal.instance.languageCode);
                body.Add(NZSessionRequest.keyAppVer, NZCore.instance.configuration.appVersion);
                body.Add(NZSessionRequest.keySdkVer, NZUnity.sdkVersion);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyTelecom, NZSystemInternal.instance.telecom);
                body.Add(NZSessionRequest.keyDeviceModel, NZSystemInternal.instance.deviceModel);
                body.Add(NZSessionRequest.keyOSVer, NZSystemInternal.instance.osVersion);
                body.Add(NZSessionRequest.keyNetwork, NZSystemInternal.instance.networkType);
                body.Add(NZSessionRequest.keyLoginType, autoLogin ? NZSessionRequest.keyLoginType_Auto : NZSessionRequest.keyLoginType_Manual);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest FacebookLoginRequest(KGIdpProfile account, bool autoLogin)
        {
            try
            {
                if (account == null || !account.IsValid()) return null;
                string openUri = "auth://v3/auth/loginFacebook";
                string uri = "v3/auth/loginFacebook";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppSecret, NZCore.instance.configuration.appSecret);
                // Facebook login sends the account's userId as idpId and the system device id as
                // deviceId. It omits the serial number that the device and Obnenix logins include.
                body.Add(NZSessionRequest.keyIdpId, account.userId);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                body.Add(NZSessionRequest.keyAccessToken, account.accessToken);
                body.Add(NZSessionRequest.keyCountry, NZSystemInternal.instance.countryCode);
                body.Add(NZSessionRequest.keyLanguage, NZSystemInternal.instance.languageCode);
                body.Add(NZSessionRequest.keyAppVer, NZCore.instance.configuration.appVersion);
                body.Add(NZSessionRequest.keySdkVer, NZUnity.sdkVersion);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyTelecom, NZSystemInternal.instance.telecom);
                // deviceModel is read from KGSystem here and in the Obnenix login, while the ZAT
                // and device logins read NZSystemInternal.instance.deviceModel; both sources go
                // under the same key.
                body.Add(NZSessionRequest.keyDeviceModel, KGSystem.deviceModel);
                body.Add(NZSessionRequest.keyOSVer, NZSystemInternal.instance.osVersion);
                body.Add(NZSessionRequest.keyNetwork, NZSystemInternal.instance.networkType);
                body.Add(NZSessionRequest.keyLoginType, autoLogin ? NZSessionRequest.keyLoginType_Auto : NZSessionRequest.keyLoginType_Manual);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest ObnenixLoginRequest(KGIdpProfile account, bool autoLogin)
        {
            try
            {
                if (account == null || !account.IsValid()) return null;
                string openUri = "auth://v3/auth/loginObnenix";
                string uri = "v3/auth/loginObnenix";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppSecret, NZCore.instance.configuration.appSecret);
                // The Obnenix login carries both identities: the provider's userId as idpId, the
                // system device id and serial number, and the provider access token.
                body.Add(NZSessionRequest.keyIdpId, account.userId);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                body.Add(NZSessionRequest.keySerialNo, NZSystemInternal.instance.serialNo);
                body.Add(NZSessionRequest.keyAccessToken, account.accessToken);
                body.Add(NZSessionRequest.keyCountry, NZSystemInternal.instance.countryCode);
                body.Add(NZSessionRequest.keyLanguage, NZSystemInternal.instance.languageCode);
                body.Add(NZSessionRequest.keyAppVer, NZCore.instance.configuration.appVersion);
                body.Add(NZSessionRequest.keySdkVer, NZUnity.sdkVersion);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyTelecom, NZSystemInternal.instance.telecom);
                body.Add(NZSessionRequest.keyDeviceModel, KGSystem.deviceModel);
                body.Add(NZSessionRequest.keyOSVer, NZSystemInternal.instance.osVersion);
                body.Add(NZSessionRequest.keyNetwork, NZSystemInternal.instance.networkType);
                body.Add(NZSessionRequest.keyLoginType, autoLogin ? NZSessionRequest.keyLoginType_Auto : NZSessionRequest.keyLoginType_Manual);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }
        /// <summary>
        /// 로그아웃 요청을 하기 위한 인스턴스를 생성하는 함수
        /// </summary>
        /// <returns>로그아웃 정보</returns>
        public static NZSessionRequest ZATLogoutRequest(KGSessionData authData)
        {
            try
            {
                // Logout checks only IsValid, not IsValidDate as the ZAT login does. The body
                // carries no locale or network values, and deviceId comes from KGSystem.deviceId
                // rather than NZSystemInternal.
                if (authData == null || !authData.IsValid()) return null;
                string openUri = "auth://v3/zat/logout";
                string uri = "v3/zat/logout";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppSecret, NZCore.instance.configuration.appSecret);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                body.Add(NZSessionRequest.keyAppVer, NZCore.instance.configuration.appVersion);
                body.Add(NZSessionRequest.keySdkVer, NZUnity.sdkVersion);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyDeviceId, KGSystem.deviceId);
                body.Add(NZSessionRequest.keyZAT, authData.zinnyAccessToken);
                return new NZSessionRequest(openUri, uri, body);

            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// 회원탈퇴 요청을 하기 위한 인스턴스를 생성하는 함수
        /// </summary>
        /// <returns>회원탈퇴 정보</returns>
        public static NZSessionRequest UnregisterRequest(KGSessionData authData)
        {
            try
            {
                // Player removal sends only the app id and the session's player id. No app secret
                // or access token is put in this body.
                if (authData == null || !authData.IsValid()) return null;
                string openUri = "profile://v2/player/waitForRemove";
                string uri = "v3/player/waitForRemove";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// 세션 유효기간 연장 요청을 하기 위한 인스턴스를 생성하는 함수
        /// </summary>
        /// <returns>세션 유효기간 갱신 인스턴스</returns>
        public static NZSessionRequest ZATRefreshRequest(KGSessionData authData)
        {
            try
            {
                // Refresh also checks only IsValid. It resends the current access token and player
                // id together with app and device identification.
                if (authData == null || !authData.IsValid()) return null;
                string openUri = "auth://v3/zat/refreshToken";
                string uri = "v3/zat/refresh";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppSecret, NZCore.instance.configuration.appSecret); // NZ v3에서 ZAT Refresh에 App SECRET이 들어감.
                body.Add(NZSessionRequest.keyAppVer, NZCore.instance.configuration.appVersion);
                body.Add(NZSessionRequest.keySdkVer, NZUnity.sdkVersion);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                body.Add(NZSessionRequest.keyZAT, authData.zinnyAccessToken);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// Takes no arguments and performs no input check. It identifies only the app and the
        /// device (OS, serial number, device id, market and versions), with no player id or session
        /// data.
        /// </summary>
        public static NZSessionRequest CreateTokenRequest()
        {
            try
            {
                string openUri = "auth://v3/zd3/createToken";
                string uri = "/v3/device/accessToken/create";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppSecret, NZCore.instance.configuration.appSecret);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyOSVer, NZSystemInternal.instance.osVersion);
                body.Add(NZSessionRequest.keySerialNo, NZSystemInternal.instance.serialNo);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keySdkVer, NZUnity.sdkVersion);
                body.Add(NZSessionRequest.keyAppVer, NZCore.instance.configuration.appVersion);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest ConnectRequest(KGIdpProfile afterProfile)
        {
            try
            {
                string openUri = "auth://v3/connect/" + afterProfile.idpCode.ToLower();
                string uri = "v3/account/connect";
                if (afterProfile.idpCode.Equals(KGIdpCode.Obnenix)) uri += "Obnenix";
                else if (afterProfile.idpCode.Equals(KGIdpCode.Facebook)) uri += "Facebook";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppSecret, NZCore.instance.configuration.appSecret);
                body.Add(NZSessionRequest.keyIdpId, afterProfile.userId);
                // Sends the new provider's userId and access token with the device id. No player
                // id or session token is included in this body.
                body.Add(NZSessionRequest.keyAccessToken, afterProfile.accessToken);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest UseCouponRequest(string couponCode)
        {
            try
            {
                // A null or empty code is rejected before any body is built. The player id comes
                // from NZCore.instance.localPlayer, so a null local player throws and is caught as
                // a null result.
                if (string.IsNullOrEmpty(couponCode)) return null;
                string openUri = "coupon://v2/coupon/useForApp";
                string uri = "v3/coupon/use";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyCouponCode, couponCode);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest InfodeskRequest()
        {
            try
            {
                string openUri = "infodesk://v2/getAppClient";
                // The second path is the empty string for infodesk calls, here and in
                // registerWhitelistRequest.
                string uri = "";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyAppVer, NZCore.instance.configuration.appVersion);
                body.Add(NZSessionRequest.keySdkVer, NZUnity.sdkVersion);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyLanguage, NZSystemInternal.instance.languageCode);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                // Writes the sdk version to the debug log every time this request is built.
                KGDebug.Debug("sdkVer : " + NZUnity.sdkVersion);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest registerWhitelistRequest(KGSessionData authData, string deviceNickname)
        {
            try
            {
                // Requires both a valid session and a non-empty nickname. The session's player id
                // is sent under "modUser", not "playerId".
                if (authData == null || !authData.IsValid()) return null;
                if (string.IsNullOrEmpty(deviceNickname)) return null;
                string openUri = "infodesk://v2/registerWhitelist";
                string uri = "";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                body.Add(NZSessionRequest.keyDeviceNick, deviceNickname);
                body.Add(NZSessionRequest.keyModUser, authData.playerId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest CheckPlusFriendRequest(int plusFriendId)
        {
            try
            {
                string openUri = "inhousegw://v3/talk/plusFriend/check";
                string uri = "v3/plusFriend/check";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                // The player id comes from KGLocalPlayer.currentPlayer here, not from
                // NZCore.instance.localPlayer as in the coupon and leaderboard requests. The int
                // plus-friend id is boxed into the body unchanged.
                body.Add(NZSessionRequest.keyPlayerId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyPlusFriendId, plusFriendId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest AddPlusFriendRequest(int plusFriendId)
        {
            try
            {
                // The body is the same as in CheckPlusFriendRequest; only the two path strings
                // differ.
                string openUri = "inhousegw://v3/talk/plusFriend/add";
                string uri = "v3/plusFriend/add";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyPlusFriendId, plusFriendId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest RecommendedInvitableFriendsRequest(int recommendLimit, int offset, int limit)
        {
            try
            {
                string openUri = "inhousegw://v3/talk/recommend/friend/get";
                string uri = "v3/talk/recommend/friend/get";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, KGLocalPlayer.currentPlayer.playerId);
                // recommendLimit is optional: any value of -1 or lower leaves the key out, while 0
                // and above are sent. For example (-1, 0, 20) sends offset 0 and limit 20 with no
                // recommendLimit, and (5, 0, 20) also sends recommendLimit 5. offset and limit are
                // always sent, without range checks.
                if (recommendLimit > -1) body.Add(NZSessionRequest.keyRecommendLimit, recommendLimit);
                body.Add(NZSessionRequest.keyOffset, offset);
                body.Add(NZSessionRequest.keyLimit, limit);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest SendGuildChatRequest(int worldId, int guildId, int templateId, string extra)
        {
            try
            {
                string openUri = "guildchat://v3/chat/sendLink";
                string uri = "v3/guildchat/chat/sendLink";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyWorldId, worldId);
                body.Add(NZSessionRequest.keyGuildId, guildId);
                body.Add(NZSessionRequest.keyTemplateId, templateId);
                // extra is sent only when it is non-empty; null and "" both leave the key out.
                // worldId, guildId and templateId are sent as ints with no checks.
                if (!string.IsNullOrEmpty(extra)) body.Add(NZSessionRequest.keyExtra, extra);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest SendNewGuildChatRequest(int worldId, int guildId, int templateId, string extra)
        {
            try
            {
                string openUri = "guildchat://v3/chat/sendLink";
                string uri = "v3/guildchat/chat/sendLink";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyWorldId, worldId);
                body.Add(NZSessionRequest.keyGuildId, guildId);
                body.Add(NZSessionRequest.keyTemplateId, templateId);
                if (!string.IsNullOrEmpty(extra)) body.Add(NZSessionRequest.keyExtra, extra);
                // Identical to SendGuildChatRequest, including both path strings, except for this
                // fixed linkVersion entry of "4.0".
                body.Add(NZSessionRequest.keyLinkVersion, "4.0");
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadInvitationEventRequest()
        {
            try
            {
                // Listing invitation events needs only the app id; no player or device data is
                // sent.
                string openUri = "promotion://v4/invitation/event/list";
                string uri = "v3/promotion/invitation/event/list";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadInvitationSendersCountRequest(int eventId)
        {
            try
            {
                string openUri = "promotion://v4/invitation/record/sender/count";
                string uri = "v3/promotion/invitation/record/sender/count";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                // The local player's id goes under the "userId" key here and in the three
                // invitation record requests below, not under "playerId".
                body.Add(NZSessionRequest.keyUserId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyInvitationEventId, eventId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadInvitationReceiversCountRequest(int eventId)
        {
            try
            {
                // Same body as LoadInvitationSendersCountRequest; only the paths differ.
                string openUri = "promotion://v4/invitation/record/receiver/count";
                string uri = "v3/promotion/invitation/record/receiver/count";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyUserId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyInvitationEventId, eventId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadInvitationSendersRequest(int eventId)
        {
            try
            {
                // Same body as the count requests above; only the list paths differ.
                string openUri = "promotion://v4/invitation/record/sender/list";
                string uri = "v3/promotion/invitation/record/sender/list";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyUserId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyInvitationEventId, eventId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadInvitationReceiversRequest(int eventId)
        {
            try
            {
                // Same body again; only the receiver list paths differ.
                string openUri = "promotion://v4/invitation/record/receiver/list";
                string uri = "v3/promotion/invitation/record/receiver/list";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyUserId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyInvitationEventId, eventId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadRecommendInvitationFriendsRequest(int recommendLimit, int offset, int limit)
        {
            try
            {
                string openUri = "inhousegw://v4/talk/friend/getInvitableList";
                string uri = "v3/talk/friend/getInvitableList";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, KGLocalPlayer.currentPlayer.playerId);
                // Same optional recommendLimit rule as RecommendedInvitableFriendsRequest:
                // negative values leave the key out.
                if (recommendLimit > -1) body.Add(NZSessionRequest.keyRecommendLimit, recommendLimit);
                body.Add(NZSessionRequest.keyOffset, offset);
                body.Add(NZSessionRequest.keyLimit, limit);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest SendInvitationMessageRequest(int eventId, Dictionary<string, object> profile, string templateId, Dictionary<string, object> argumentDic)
        {
            try
            {
                string openUri = "inhousegw://v4/talk/friend/sendInvitationMessage";
                string uri = "v3/talk/friend/sendInvitationMessage";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keySenderPlayerId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyInvitationEventId, eventId);
                // The profile indexer throws KeyNotFoundException when "memberKey" or
                // "impressionId" is missing, and a null profile throws NullReferenceException.
                // Either exception is caught and gives null. The values are copied as objects,
                // without casting.
                body.Add(NZSessionRequest.keyReceiverMemberKey, profile["memberKey"]);
                body.Add(NZSessionRequest.keyImpressionId, profile["impressionId"]);
                body.Add(NZSessionRequest.keyTemplateId, templateId);
                // Here the template arguments are a Dictionary<string, object>, unlike the
                // string-valued arguments of the message wrappers below. A null dictionary leaves
                // templateArgs out.
                if (argumentDic != null) body.Add(NZSessionRequest.keyTemplateArgs, argumentDic);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// Shared builder for the six message wrappers below. receiverType decides which entry of
        /// receiverInfo becomes receiverId and what receiverIdType says, and isOld decides whether
        /// templateVer is added.
        /// </summary>
        private static NZSessionRequest _SendMessageRequest(Dictionary<string, object> receiverInfo, string templateId, Dictionary<string, string> argumentDic, KGReceiverType receiverType, bool isOld)
        {
            try
            {
                string openUri = "inhousegw://v3/talk/message/send";
                string uri = "v3/" + "/talk/message/send";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keySenderPlayerId, KGLocalPlayer.currentPlayer.playerId);
                // For Uuid and PlayerId the entry is cast straight to string, so a non-string
                // value throws InvalidCastException and the method returns null. A receiverType
                // outside the three handled values adds neither receiverIdType nor receiverId.
                if (receiverType == KGReceiverType.Uuid)
                {
                    body.Add(NZSessionRequest.keyReceiverIdType, "uuid");
                    body.Add(NZSessionRequest.keyReceiverId, (string)receiverInfo["uuid"]);
                }
                else if (receiverType == KGReceiverType.PlayerId)
                {
                    body.Add(NZSessionRequest.keyReceiverIdType, "playerId");
                    body.Add(NZSessionRequest.keyReceiverId, (string)receiverInfo["playerId"]);
                }
                else if (receiverType == KGReceiverType.ChatId)
                {
                    body.Add(NZSessionRequest.keyReceiverIdType, "chatId");
                    // The cast unboxes, so "chatId" must hold a boxed long: a boxed int there
                    // throws InvalidCastException and the method returns null. A chatId of 123L is
                    // sent as the string "123".
                    body.Add(NZSessionRequest.keyReceiverId, ((long)receiverInfo["chatId"]).ToString());
                }
                // The old-style wrappers pass isOld true and add templateVer "3.5", and the New
                // wrappers leave it out. templateId is added even when null, while a null
                // argumentDic leaves templateArgs out.
                if (isOld) body.Add(NZSessionRequest.keyTemplateVer, "3.5");
                body.Add(NZSessionRequest.keyTemplateId, templateId);
                if (argumentDic != null) body.Add(NZSessionRequest.keyTemplateArgs, argumentDic);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// The invite wrappers address the receiver by "uuid", the game wrappers by "playerId" and
        /// the group chat wrappers by "chatId".
        /// </summary>
        public static NZSessionRequest SendInviteMessageRequest(Dictionary<string, object> obnenixProfile, string templateId, Dictionary<string, string> argumentDic)
        {
            return _SendMessageRequest(obnenixProfile, templateId, argumentDic, KGReceiverType.Uuid, true);
        }

        public static NZSessionRequest SendGameMessageRequest(Dictionary<string, object> obnenixProfile, string templateId, Dictionary<string, string> argumentDic)
        {
            return _SendMessageRequest(obnenixProfile, templateId, argumentDic, KGReceiverType.PlayerId, true);
        }

        public static NZSessionRequest SendGroupChatMessageRequest(Dictionary<string, object> groupChat, string templateId, Dictionary<string, string> argumentDic)
        {
            return _SendMessageRequest(groupChat, templateId, argumentDic, KGReceiverType.ChatId, true);
        }

        /// <summary>
        /// The New wrappers mirror the three above but pass isOld false, so no templateVer is sent.
        /// </summary>
        public static NZSessionRequest SendNewInviteMessageRequest(Dictionary<string, object> obnenixProfile, string templateId, Dictionary<string, string> argumentDic)
        {
            return _SendMessageRequest(obnenixProfile, templateId, argumentDic, KGReceiverType.Uuid, false);
        }

        public static NZSessionRequest SendNewGameMessageRequest(Dictionary<string, object> obnenixProfile, string templateId, Dictionary<string, string> argumentDic)
        {
            return _SendMessageRequest(obnenixProfile, templateId, argumentDic, KGReceiverType.PlayerId, false);
        }

        public static NZSessionRequest SendNewGroupChatMessageRequest(Dictionary<string, object> groupChat, string templateId, Dictionary<string, string> argumentDic)
        {
            return _SendMessageRequest(groupChat, templateId, argumentDic, KGReceiverType.ChatId, false);
        }


        /// <summary>
        /// 점수 리포팅 Request
        /// </summary>
        public static NZSessionRequest ReportScoreRequest(string leaderboardId, long score)
        {
            try
            {
                // Reports an absolute score as a long for the local player from
                // NZCore.instance.localPlayer. AccumulateScoreRequest below sends a change instead
                // of a total.
                string openUri = "leaderboard://v4/reportScore";
                string uri = "v3/leaderboard/score/report ";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyLeaderboardId, leaderboardId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyScore, score);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// 점수 증가 Request
        /// </summary>
        public static NZSessionRequest AccumulateScoreRequest(string leaderboardId, long delta)
        {
            try
            {
                // delta is sent unchanged; a negative value is not rejected here.
                string openUri = "leaderboard://v4/accumulateScore";
                string uri = "v3/leaderboard/score/accumulate";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyLeaderboardId, leaderboardId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyDelta, delta);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// 속성 저장 Request
        /// </summary>
        public static NZSessionRequest SavePropertiesRequest(Dictionary<string, object> properties)
        {
            try
            {
                string openUri = "leaderboard://v4/putProperty";
                string uri = "v3/leaderboard/putProperty";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                // properties is stored as one nested dictionary under "property". A null
                // dictionary is added as a null value rather than rejected.
                body.Add(NZSessionRequest.keyProperty, properties);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// 내 랭킹 정보를 Request
        /// </summary>
        public static NZSessionRequest GetRankRequest(string playerId, string leaderboardId, int seasonSeq)
        {
            try
            {
                string openUri = "leaderboard://v4/getRank";
                string uri = "v3/leaderboard/rank/get";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyLeaderboardId, leaderboardId);
                // Uses the caller's playerId rather than the local player, so a rank can be
                // requested for any player id. seasonSeq is passed without checks.
                body.Add(NZSessionRequest.keyPlayerId, playerId);
                body.Add(NZSessionRequest.keySeasonSeq, seasonSeq);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest GetRankedScoresRequest(string leaderboardId, int seasonSeq, int beginRanking, int endRanking)
        {
            try
            {
                string openUri = "leaderboard://v4/getRankedScores";
                string uri = "v3/leaderboard/rank/getList";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyLeaderboardId, leaderboardId);
                body.Add(NZSessionRequest.keySeasonSeq, seasonSeq);
                // The range goes under fromRank and toRank: beginRanking 1 and endRanking 10 are
                // sent as fromRank 1 and toRank 10. Nothing checks that the start does not exceed
                // the end.
                body.Add(NZSessionRequest.keyBeginRanking, beginRanking);
                body.Add(NZSessionRequest.keyEndRanking, endRanking);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest GetScoresRequest(string leaderboardId, int seasonSeq, List<string> playerIds)
        {
            try
            {
                string openUri = "leaderboard://v4/getScores";
                string uri = "v3/leaderboard/score/getList";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyLeaderboardId, leaderboardId);
                body.Add(NZSessionRequest.keySeasonSeq, seasonSeq);
                // The list is stored by reference, so changes to playerIds before serialization
                // appear in the request. Unlike LoadPlayersRequest, a null or empty list is not
                // rejected here.
                body.Add(NZSessionRequest.keyPlayerIds, playerIds);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LogRequest(Dictionary<string, object> logBody)
        {
            try
            {
                string openUri = "log://v2/writePlayerLogForApp";
                string uri = "v3/log/writePlayerLog";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                // logBody is nested under "logBody" rather than merged. The Write*LogRequest
                // factories below instead merge the caller's entries into the top level of the
                // body.
                body.Add(NZSessionRequest.keyLogBody, logBody);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// 사용자 로그를 전송하기 위한 인스턴스를 생성하는 함수
        /// </summary>
        /// <param name="logBody">로그 정보</param>
        /// <returns>사용자 로그 전송 인스턴스</returns>
        public static NZSessionRequest WriteActionLogRequest(Dictionary<string, object> logBody)
        {
            try
            {
                string openUri = "log://v3/app/writeActionLog";
                string uri = "v3/log/writeActionLog";
                // The copy constructor puts the caller's entries into a new top-level dictionary,
                // so the caller's dictionary is not modified. If logBody already holds appId,
                // playerId, market or country, the Add that follows throws ArgumentException and
                // the method returns null. A null logBody fails in the constructor and also gives
                // null. Country comes from KGSystem.countryCode.
                Dictionary<string, object> body = new Dictionary<string, object>(logBody);
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyCountry, KGSystem.countryCode);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest WriteNetworkLogRequest(Dictionary<string, object> logBody)
        {
            try
            {
                string openUri = "log://v3/app/writeNetworkLog";
                string uri = "v3/log/writeNetworkLog";
                // Same merge-then-append rule as WriteActionLogRequest, including the
                // duplicate-key failure; only the log type in the paths differs.
                Dictionary<string, object> body = new Dictionary<string, object>(logBody);
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyCountry, KGSystem.countryCode);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest WriteRoundLogRequest(Dictionary<string, object> logBody)
        {
            try
            {
                string openUri = "log://v3/app/writeRoundLog";
                string uri = "v3/log/writeRoundLog";
                // Same merge-then-append rule as WriteActionLogRequest; only the paths differ.
                Dictionary<string, object> body = new Dictionary<string, object>(logBody);
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyCountry, KGSystem.countryCode);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest WriteItemLogRequest(Dictionary<string, object> logBody)
        {
            try
            {
                string openUri = "log://v3/app/writeItemLog";
                string uri = "v3/log/writeItemLog";
                // Same merge-then-append rule as WriteActionLogRequest; only the paths differ.
                Dictionary<string, object> body = new Dictionary<string, object>(logBody);
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyCountry, KGSystem.countryCode);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest WriteResourceLogRequest(Dictionary<string, object> logBody)
        {
            try
            {
                string openUri = "log://v3/app/writeResourceLog";
                string uri = "v3/log/writeResourceLog";
                // Same merge-then-append rule as WriteActionLogRequest; only the paths differ.
                Dictionary<string, object> body = new Dictionary<string, object>(logBody);
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyCountry, KGSystem.countryCode);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadMessagesRequest(string messageBoxId, KGMessage.KGMessageState states, long pageKey, int count)
        {
            try
            {
                // A count of 0 or less returns null before any body is built. pageKey is passed
                // through as a long without checks.
                if (count <= 0) return null;
                string openUri = "delivery://v3/message/getMessages";
                string uri = "v3/message/getList";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyReceiverId, NZCore.instance.localPlayer.playerId);
                // A null or empty box id leaves messageBoxId out of the body.
                if (messageBoxId != null && messageBoxId.Length > 0)
                {
                    body.Add(NZSessionRequest.keyMessageBoxId, messageBoxId);
                }
                body.Add(NZSessionRequest.keyNextPageKey, pageKey);
                body.Add(NZSessionRequest.keyCount, count);
                // Each flag set in states adds one lowercase name, always in the order unread,
                // read, deleted, expired. For example Read | Unread gives ["unread", "read"]. With
                // no flags set, an empty list is still sent under "states".
                List<string> stateStrs = new List<string>();
                if ((states & KGMessage.KGMessageState.Unread) != 0)
                {
                    stateStrs.Add("unread");
                }
                if ((states & KGMessage.KGMessageState.Read) != 0)
                {
                    stateStrs.Add("read");
                }
                if ((states & KGMessage.KGMessageState.Deleted) != 0)
                {
                    stateStrs.Add("deleted");
                }
                if ((states & KGMessage.KGMessageState.Expired) != 0)
                {
                    stateStrs.Add("expired");
                }
                body.Add(NZSessionRequest.keyStates, stateStrs);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadUnreadMessageCountsRequest(string messageBoxId)
        {
            try
            {
                // Only null is rejected. The empty string is accepted and gives a request without
                // messageBoxId, like the no-box case of LoadMessagesRequest.
                if (messageBoxId == null) return null;
                string openUri = "delivery://v3/message/getUnreadMessageCount";
                string uri = "v3/message/getUnreadCount";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyReceiverId, NZCore.instance.localPlayer.playerId);
                if (messageBoxId != null && messageBoxId.Length > 0)
                    body.Add(NZSessionRequest.keyMessageBoxId, messageBoxId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest MarkAsReadMessagesRequest(List<KGMessage> messages)
        {
            try
            {
                // Only the message ids go into the body, in list order, with duplicates kept. An
                // empty list is sent as an empty messageIds array, and a null element throws and
                // is caught as null.
                if (messages == null) return null;
                List<string> messageIds = new List<string>();
                foreach (KGMessage message in messages)
                {
                    messageIds.Add(message.messageId);
                }
                string openUri = "delivery://v3/message/markAsRead";
                string uri = "v3/message/markAsRead";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyReceiverId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyMessageIds, messageIds);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest DeleteMessagesRequest(List<KGMessage> messages)
        {
            try
            {
                // Same id extraction and rules as MarkAsReadMessagesRequest; only the paths
                // differ.
                if (messages == null) return null;
                List<string> messageIds = new List<string>();
                foreach (KGMessage message in messages)
                {
                    messageIds.Add(message.messageId);
                }
                string openUri = "delivery://v3/message/deleteMessages";
                string uri = "v3/message/finish";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyReceiverId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyMessageIds, messageIds);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// 플레이어 세션 유효기간 연장 요청을 하기 위한 인스턴스를 생성하는 함수
        /// </summary>
        /// <param name="authData">세션 정보</param>
        /// <param name="sequence">sequence 정보</param>
        /// <param name="interval">interval 정보</param>
        /// <returns>세션 유효기간 갱신 인스턴스</returns>
        public static NZSessionRequest HeartbeatRequest(KGSessionData authData, long sequence, long interval)
        {
            try
            {
                // sequence and interval go in as longs under "seq" and "heartbeatIntervals", and
                // neither is range-checked. The player id comes from the session rather than the
                // local player.
                if (authData == null || !authData.IsValid()) return null;
                string openUri = "presence://v2/player/heartbeat";
                string uri = "v3/player/heartbeat";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                body.Add(NZSessionRequest.keyOS, NZSystemInternal.instance.os);
                body.Add(NZSessionRequest.keyCountry, NZSystemInternal.instance.countryCode);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                body.Add(NZSessionRequest.keySequence, sequence);
                body.Add(NZSessionRequest.keyHeartbeatInterval, interval);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LocalPlayerRequest(KGSessionData authData)
        {
            try
            {
                // authData is not checked here, so a null session throws NullReferenceException
                // and is caught as a null result. The fields list names the six player fields to
                // return, in a fixed order.
                string openUri = "profile://v2/player/getLocal";
                string uri = "v3/player/getLocal";
                List<string> fields = new List<string>();
                fields.Add("playerId");
                fields.Add("customProperty");
                fields.Add("pushOption");
                fields.Add("secureProperty");
                fields.Add("agreement");
                fields.Add("memberKey");
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                body.Add(NZSessionRequest.keyFields, fields);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadPlayersRequest(List<string> playerIds)
        {
            try
            {
                // A null or empty id list returns null before anything else. Only the playerId and
                // customProperty fields are requested.
                if (playerIds == null || playerIds.Count <= 0) return null;
                string openUri = "profile://v2/player/getList";
                string uri = "v3/player/getList";
                List<string> fields = new List<string>();
                fields.Add("playerId");
                fields.Add("customProperty");
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerIds, playerIds);
                body.Add(NZSessionRequest.keyFields, fields);
                // fillInOnline is added only when the current infodesk turns on usePlayerOnline.
                if (NZInfodesk.currentInfodesk.usePlayerOnline) body.Add(NZSessionRequest.keyFillOnline, true);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadPlayersWithIdpIdsRequest(string idpCode, List<string> idpIds)
        {
            try
            {
                // Both a non-empty idpCode and a non-empty id list are required. Besides playerId
                // and customProperty, this request also asks for the idpId field.
                if (string.IsNullOrEmpty(idpCode)) return null;
                if (idpIds == null || idpIds.Count <= 0) return null;
                string openUri = "profile://v2/player/getListWithIdpId";
                string uri = "v3/player/getListWithIdpId";
                List<string> fields = new List<string>();
                fields.Add("playerId");
                fields.Add("customProperty");
                fields.Add("idpId");
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                // Only the exact lowercase code "obnenix" is replaced by a different fixed code,
                // because string.Equals is case-sensitive. Any other value, including "Obnenix",
                // is sent unchanged.
                if (idpCode.Equals("obnenix")) body.Add(NZSessionRequest.keyIdpCode, "kakaocapri");
                else body.Add(NZSessionRequest.keyIdpCode, idpCode);
                body.Add(NZSessionRequest.keyIdpIds, idpIds);
                body.Add(NZSessionRequest.keyFields, fields);
                if (NZInfodesk.currentInfodesk.usePlayerOnline) body.Add(NZSessionRequest.keyFillOnline, true);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest SaveCustomPropertiesRequest(KGSessionData authData, Dictionary<string, string> customProperties)
        {
            try
            {
                if (authData == null || !authData.IsValid()) return null;
                // A null dictionary is rejected, but an empty one is sent as is. The properties
                // are string-to-string and nested under "customProperty".
                if (customProperties == null) return null;
                string openUri = "profile://v2/player/update";
                string uri = "v3/player/update";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                body.Add(NZSessionRequest.keyCustomProperty, customProperties);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest SetLanguageCodeRequest(KGSessionData authData, string languageCode)
        {
            try
            {
                // Uses the same paths as SaveCustomPropertiesRequest but sends the "lang" key.
                // languageCode is not checked, so null is sent as a null value. keyLanguageCode
                // and keyLanguage share the string "lang", so a body holding both would throw on
                // the second Add.
                if (authData == null || !authData.IsValid()) return null;
                string openUri = "profile://v2/player/update";
                string uri = "v3/player/update";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                body.Add(NZSessionRequest.keyLanguageCode, languageCode);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest SaveAgreementRequest(KGSessionData authData, Dictionary<string, object> agreements)
        {
            try
            {
                if (authData == null || !authData.IsValid()) return null;
                // A null agreements dictionary is rejected; any other value is nested under
                // "agreement" as given.
                if (agreements == null) return null;
                string openUri = "profile://v2/player/setAgreement";
                string uri = "v3/player/setAgreement";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, authData.playerId);
                body.Add(NZSessionRequest.keyAgreement, agreements);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadPromotionsRequest(bool isHidden)
        {
            try
            {
                // isHidden switches both paths together: false gives the starting-popup pair and
                // true the hidden-list pair. The body is the same either way, with deviceId from
                // KGSystem.deviceId and the player from KGLocalPlayer.currentPlayer.
                string openUri = "promotion://v2/getStartingPopupPromotions";
                if (isHidden) openUri = "promotion://v2/getHiddenPromotions";
                string uri = "v3/promotion/getStartingPopups";
                if (isHidden) uri = "v3/promotion/getHiddenList";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, KGLocalPlayer.currentPlayer.playerId);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                body.Add(NZSessionRequest.keyDeviceId, KGSystem.deviceId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest LoadEndingPromotionRequest()
        {
            try
            {
                string openUri = "promotion://v2/getEndingPopupPromotion";
                string uri = "v3/promotion/getEndingPopup";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                // Takes the player from NZCore.instance.localPlayer, while LoadPromotionsRequest
                // reads KGLocalPlayer.currentPlayer.
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyMarket, NZCore.instance.configuration.market);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest ApplyRequest(int sequence)
        {
            try
            {
                string openUri = "promotion://v2/applyPromotion";
                string uri = "v3/promotion/apply";
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                body.Add(NZSessionRequest.keyPlayerId, NZCore.instance.localPlayer.playerId);
                body.Add(NZSessionRequest.keyDeviceId, NZSystemInternal.instance.deviceId);
                // The promotion sequence goes under "seq", the key the heartbeat uses for its
                // counter, boxed as an int here and as a long there.
                body.Add(NZSessionRequest.keySequence, sequence);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }

        public static NZSessionRequest PushRequest(List<string> playerIds, string title, string message)
        {
            try
            {
                string openUri = "push_instance://v2/push/sendByPlayerIds";
                string uri = "v3/push/offline/send";
                Dictionary<string, object> body = new Dictionary<string, object>();
                // None of the arguments is checked: a null id list, title or message is sent as a
                // null value. The body carries no sender player id.
                body.Add(NZSessionRequest.keyPlayerIds, playerIds);
                body.Add(NZSessionRequest.keyContentTitle, title);
                body.Add(NZSessionRequest.keyContentText, message);
                body.Add(NZSessionRequest.keyAppId, NZCore.instance.configuration.appId);
                return new NZSessionRequest(openUri, uri, body);
            }
            catch (Exception e)
            {
                KGDebug.Exception(e);
                return null;
            }
        }
    }

}
