using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MidaVex.API
{
    /// <summary>
    /// 게임 사용자(플레이어) 정보.<para/>
    /// 로그인한 게임 사용자의 정보를 조회하는 등의 기능을 제공합니다.
    /// </summary>
    public sealed class MILATRAPlayer : MILATRAObject
    {
        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyIdpProfile = "idpProfile";
        private static readonly string keyConnectedIdpList = "connectedIdpList";
        private static readonly string keyMemberKey = "memberKey";
        private static readonly string keyPlayerNickname = "playerNickname";
        private static readonly string keyBridgeTokenPayload = "bridgeTokenPayload";

        private readonly bool isFriend;

        internal MILATRAPlayer(Dictionary<string, object> dictionary, bool isFriend = false) : base(dictionary)
        {
            this.isFriend = isFriend;
        }

        #region Platform Player

        /// <summary>
        /// 현재 게임을 플레이하는 Player를 반환한다.
        /// </summary>
        public static MILATRAPlayer CurrentPlayer
        {
            get
            {
                ResponseBody result = BrokerManager.RequestSync("Tube://Player.currentPlayer", () => new Dictionary<string, object> { });

                var currentPlayerDic = (Dictionary<string, object>)result.ResultValue;
                if (currentPlayerDic != null)
                    return new MILATRAPlayer(currentPlayerDic);
                else
                    return null;
            }
        }

        /// <summary>
        /// MidaVex Platform에서 플레이어를 구분하는 ID
        /// </summary>
        public string PlayerId
        {
            get { return GetValueOrDefault(keyPlayerId, string.Empty); }
        }

        /// <summary>
        /// 게임을 플레이 중인 유저의 IDP 프로필 정보 입니다.
        /// </summary>
        public MILATRAIdpProfile IdpProfile
        {
            get
            {
                var idpProfileDic = GetValueOrDefault<Dictionary<string, object>>(keyIdpProfile, new Dictionary<string, object>());
                if (idpProfileDic != null)
                {
                    if (idpProfileDic.TryGetValue(MILATRAIdpProfile.keyIdpCode, out object value))
                    {
                        string fieldString = Convert.ToString(value);

                        if (string.Equals(fieldString, MILATRAIdpCode.Obnenix.ToLowerString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (isFriend == true)
                                return new MILATRAObnenixFriendProfile(idpProfileDic);

                            return new MILATRAObnenixProfile(idpProfileDic);
                        }
                        else
                        {
                            return new MILATRAIdpProfile(idpProfileDic);
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// 게임 서버에서 사용하는 회원 key
        /// </summary>
        public string MemberKey
        {
            get { return GetValueOrDefault(keyMemberKey, string.Empty); }
        }

        /// <summary>
        /// 게임에서 사용 중인 유저 닉네임
        /// </summary>
        public string PlayerNickname
        {
            get { return GetValueOrDefault(keyPlayerNickname, string.Empty); }
        }

        /// <summary>
        /// ToString() 메소드를 오버라이딩합니다.
        /// </summary>
        /// <returns>객체의 string 내용</returns>
        public override string ToString() =>
         $"<MILATRAPlayer(playerId:{PlayerId}, idpProfile:{IdpProfile}, "
        + $"connectedIdpList:{{{string.Join(", ", ConnectedIdpList.Select((idpCode) => idpCode.ToString()))}}}, memberKey:{MemberKey}, bridgeTokenPayload:{JsonUtil.ObjectToJson(BridgeTokenPayload)})>";
        #endregion

        #region Player

        /// <summary>
        /// MidaVex Platform 로그인 세션(Access Token)을 반환합니다. <para/>
        /// 이 액세스 토큰은 MidaVex Platform의 Tube 토큰 검증 API인 /api/verifyTube 에 게임서버에서 전달하여 <para/>
        /// 해당 게임유저의 타당성을 검증하기 위해 사용됩니다.
        /// </summary>
        /// <returns>Platform 로그인세션(Access Token)</returns>
        public static string AccessToken
        {
            get
            {
                ResponseBody result = BrokerManager.RequestSync("Tube://Player.accessToken", () => new Dictionary<string, object> { });
                var accessToken = result.ResultValue;

                return Convert.ToString(accessToken);
            }
        }

        /// <summary>
        /// 연결된 Idp 리스트를 반환합니다.
        /// </summary>
        public List<MILATRAIdpCode> ConnectedIdpList
        {
            get
            {
                var connectedIdpStrList = GetValueOrDefault(keyConnectedIdpList, new List<object>());

                List<MILATRAIdpCode> idpCodeList = new List<MILATRAIdpCode>();
                foreach (object str in connectedIdpStrList)
                {
                    if (Enum.TryParse(Convert.ToString(str), true, out MILATRAIdpCode idpCode))
                    {
                        idpCodeList.Add(idpCode);
                    }
                }

                return idpCodeList;
            }
        }

        /// <summary>
        /// 게임에서 넘겨준 서버 정보(Bridge Token)의 데이터를 Map으로 반환합니다.
        /// </summary>
        public Dictionary<string, object> BridgeTokenPayload
        {
            get
            {
                return GetValueOrDefault(keyBridgeTokenPayload, new Dictionary<string, object>());
            }
        }

        /// <summary>
        /// 현재 게임 유저의 PaymentUserId정보를 가지고 돌아오는 콜백
        /// </summary>
        /// <param name="callback">결과 콜백</param>
        public static void PaymentUserId(MILATRAResultCallback<string> callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult<string> sdkResult = new MILATRAResult<string>(apiResult);

                if (sdkResult.IsSuccess)
                {
                    sdkResult.Content = Convert.ToString(apiResult.ResultValue);
                }

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>();

            BrokerManager.RequestAsync("Tube://Player.paymentUserId", brokerArgument, brokerResultCallback);
        }

        /// <summary>
        /// 게임 유저에 대한 푸쉬 수신 여부를 반환합니다.
        /// </summary>
        /// <param name="pushOption">푸쉬 옵션</param>
        /// <returns>게임 유저의 푸쉬 수신여부</returns>
        public static bool IsEnablePush(MILATRAPushOption pushOption)
        {
            ResponseBody result = BrokerManager.RequestSync("Tube://Player.isEnablePush", () => new Dictionary<string, object>
            {
                { "pushOption", pushOption.ToLowerString() }
            });

            var resultValue = result.ResultValue;

            return Convert.ToBoolean(resultValue);
        }

        /// <summary>
        /// 게임 유저에 대한 푸시 수신 여부를 수정합니다.
        /// </summary>
        /// <param name="pushOption">푸쉬 옵션</param>
        /// <param name="enable">푸쉬의 수신 여부</param>
        /// <param name="callback">콜백</param>
        public static void EnablePush(MILATRAPushOption pushOption, bool enable, MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
            {
                { "pushOption", pushOption.ToLowerString() },
                { "enable", enable }
            };

            BrokerManager.RequestAsync("Tube://Player.enablePush", brokerArgument, brokerResultCallback);
        }

        /// <summary>
        /// 게임에 로그인 합니다.
        /// 로그인 시도 이전에 사용 가능한 IDP가 앱 마켓에 업데이트 버전이 있는지 체크합니다. <para/>
        /// 업데이트가 확인되면 업데이트 UI를 띄우고 게임을 다시 시작해야 합니다. <para/>
        /// 저장된 토큰이 있으면 자동 로그인 되어 콜백이 반환됩니다.<para/>
        /// 저장된 토큰이 없으면 로그인 UI를 표시합니다.
        /// </summary>
        public static void Login(MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                if (sdkResult.IsSuccess)
                    FirebaseCrashlyticsService.PlayerId = CurrentPlayer.PlayerId;

                callback?.Invoke(sdkResult);
            });


            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>();

            BrokerManager.RequestAsync("Tube://Player.login", brokerArgument, brokerResultCallback);
        }

        /// <summary>
        /// IDP 서비스를 입력받아 게임에 로그인 합니다. 서비스 타입을 입력하면 자동으로 로그인을 요청합니다.<para/>
        /// 로그인 시도 이전에 사용 가능한 IDP가 앱 마켓에 업데이트 버전이 있는지 체크합니다. <para/>
        /// 업데이트가 확인되면 업데이트 UI를 띄우고 게임을 다시 시작해야 합니다. <para/>
        /// 저장된 토큰이 있으면 자동 로그인 되어 콜백이 반환됩니다.<para/>
        /// 저장된 토큰이 없으면 로그인 UI를 표시합니다.
        /// </summary>
        public static void Login(MILATRAIdpCode idpCode, MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                if (sdkResult.IsSuccess)
                    FirebaseCrashlyticsService.PlayerId = CurrentPlayer.PlayerId;

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
            {
                { "idpCode", idpCode.ToLowerString() }
            };

            BrokerManager.RequestAsync("Tube://Player.login", brokerArgument, brokerResultCallback);
        }

        /// <summary>
        /// 로그인된 계정으로만 게임을 플레이할 수 있을 때 사용하며 계정 연동한다.
        /// 앱 마켓에 업데이트 버전이 있는지 체크 후 이전 버전이라면 업데이트 UI를 띄우고 게임을 다시 시작해야 한다.
        /// </summary>
        public static void Connect(MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>();

            BrokerManager.RequestAsync("Tube://Player.connect", brokerArgument, brokerResultCallback);
        }

        /// <summary>
        /// IDP 서비스를 입력받아 로그인된 계정으로만 게임을 플레이할 수 있을 때 IDP에 따른 계정 연동을 요청한다.
        /// IDP 서비스가 카카오 로그인이면, 카카오 로그인 계정과 MidaVex 계정을 연동한다. 
        /// 서비스 타입을 입력하면 자동으로 로그인을 요청한다.
        /// 앱 마켓에 업데이트 버전이 있는지 체크 후 이전 버전이라면 업데이트 UI를 띄우고 게임을 다시 시작해야 한다.
        /// </summary>
        public static void Connect(MILATRAIdpCode idpCode, MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
            {
                { "idpCode", idpCode.ToLowerString() }
            };

            BrokerManager.RequestAsync("Tube://Player.connect", brokerArgument, brokerResultCallback);
        }


        /// <summary>
        /// 사용자 단말에 저장된 세션 정보를 초기화 합니다.
        /// </summary>
        /// <param name="showUI">로그아웃 시 UI 표시 여부</param>
        /// <param name="callback">로그아웃 요청에 대한 결과</param>
        public static void Logout(bool showUI, MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
            {
                { "showUI", showUI }
            };

            BrokerManager.RequestAsync("Tube://Player.logout", brokerArgument, brokerResultCallback);
        }

        /// <summary>
        /// 게임 유저를 강제 탈퇴 처리 합니다.<para/>
        /// 콜백의 반환값과 상관 없이 계정은 백그라운드에서 탈퇴 처리 됩니다.
        /// </summary>
        public static void Unregister(bool showUI, MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
            {
                { "showUI", showUI }
            };

            BrokerManager.RequestAsync("Tube://Player.unregister", brokerArgument, brokerResultCallback);
        }

        /// <summary>
        /// 게임 유저(Player)의 로그인 상태를 반환 합니다.
        /// </summary>
        public static bool IsLoggedIn
        {
            get
            {
                ResponseBody result = BrokerManager.RequestSync("Tube://Player.isLoggedIn", () => new Dictionary<string, object> { });

                var isLoggedIn = result.ResultValue;

                return Convert.ToBoolean(isLoggedIn);
            }
        }

        /// <summary> 
        /// <para>
        /// 게임 유저 권한 관리 웹 페이지를 보여줍니다.
        /// 페이지 이동이 시도되고 정상적으로 이동되면 콜백에 success를 전달합니다.
        /// 이동되지 않으면 failure가 전달됩니다.
        /// 이동 이전에 웹 페이지에 대한 이벤트 리스너를 셋팅합니다 </para>
        /// </summary> 
        public static void OpenMyPage(MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object> { };

            BrokerManager.RequestAsync("Tube://Player.openMyPage", brokerArgument, brokerResultCallback);
        }


        /// <summary>
        /// bridgeToken을 파라미터로 받아 Player의 세션을 확립하고, 로그인 요청을 합니다.
        /// </summary>
        /// <param name="bridgeToken">player의 세션을 확립할 bridge token</param>
        /// <param name="callback">결과 콜백</param>
        public static void LoginWithBridgeToken(string bridgeToken, MILATRAResultCallback callback)
        {
            if (SdkRuntimePlatform.IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk) == false) // android or ios
            {
                callback?.Invoke(MILATRAResult.CreateNotSupportedResult());
                return;
            }

            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>
            {
                { "bridgeToken", bridgeToken },
            };

            BrokerManager.RequestAsync("Tube://Player.loginWithBridgeToken", brokerArgument, brokerResultCallback);
        }

        /// <summary>
        /// 보호자의 전화번호를 이용한 본인 확인 인증 화면을 보여줍니다.
        /// </summary>
        /// <param name="callback">결과 콜백</param>
        public static void VerifyIdentification(MILATRAResultCallback callback)
        {
            var brokerResultCallback = new Action<ResponseBody>((apiResult) =>
            {
                MILATRAResult sdkResult = new MILATRAResult(apiResult);

                callback?.Invoke(sdkResult);
            });

            Func<Dictionary<string, object>> brokerArgument = () => new Dictionary<string, object>();

            BrokerManager.RequestAsync("Tube://Player.verifyIdentification", brokerArgument, brokerResultCallback);
        }
        #endregion
    }
}
