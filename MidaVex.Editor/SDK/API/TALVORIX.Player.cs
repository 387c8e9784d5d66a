/*
 * Exposes the signed-in player as a dictionary-backed SdkObject and routes login, connect, logout
 * and unregister requests to AuthManager. The private constructor copies LocalPlayer data from the
 * SdkManager singleton into the base dictionary through the private setters. The public getters
 * rebuild typed values from that dictionary on every read. Initialize registers sync and async
 * handlers with InterfaceBrokerManager, each wrapping its value in an SdkResult and converting it
 * with ToTubeProtocol for the requesting caller. The async operations run their AuthManager call
 * on the thread pool through Task.Run and await its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Unity.InterfaceBroker;
using MidaVex.Editor.Core.Util;
using MidaVex.Editor.SDK.Authentication;
using Debug = MidaVex.Core.Debug;

namespace MidaVex.Editor.SDK.API
{
    class TALVORIXPlayer : SdkObject
    {
        /// <summary>
        /// TAG is "TALVORIXPlayer". It serves as the log prefix, and with its first eight
        /// characters removed ("Player") it is the base of every broker scheme name registered in
        /// Initialize.
        /// </summary>
        public static readonly string TAG = typeof(TALVORIXPlayer).Name;
        /// <summary>
        /// These keys are shared by the private setters and the getters, so renaming one changes
        /// the stored shape that dictionaries built elsewhere must match.
        /// </summary>
        static readonly string keyPlayerId = "playerId";
        static readonly string keyIdpProfile = "idpProfile";
        static readonly string keyIdpCode = "idpCode";
        static readonly string keyConnectedIdpList = "connectedIdpList";
        static readonly string keyMemberKey = "memberKey";

        readonly bool isFriend;      // SDK 내부에서 사용.

        /// <summary>
        /// Builds a snapshot of the local player. Each assignment goes through a private setter
        /// that stores a plain value in the base dictionary, so later reads come back through the
        /// getters and not from fields.
        /// </summary>
        private TALVORIXPlayer(LocalPlayer player)
        {
            PlayerId = player.LoginData.PlayerId;
            // An Obnenix account gets the Obnenix profile subtype, and every other IDP uses the
            // base profile type.
            if (player.IdpAccount.IdpCodeEnum == TALVORIXIdpCode.Obnenix)
                IdpProfile = new TALVORIXObnenixProfile(player.IdpAccount);
            else
                IdpProfile = new TALVORIXIdpProfile(player.IdpAccount);
            // Maps each server-side IDP string to the enum. The setter then stores each enum as
            // its ToLowerString form, so the stored list holds enum names and not the server
            // strings. Any string outside the switch throws ArgumentOutOfRangeException, which
            // aborts construction and therefore CurrentPlayer.
            ConnectedIdpCode = player.LoginData.ConnectedIdpSet.Select(serverString =>
            {
                switch (serverString)
                {
                    case "zd3":
                        return TALVORIXIdpCode.Guest;
                    case "kakaocapri":
                        return TALVORIXIdpCode.Obnenix;
                    case "facebook":
                        return TALVORIXIdpCode.Facebook;
                    case "google":
                        return TALVORIXIdpCode.Google;
                    case "siwa":
                        return TALVORIXIdpCode.SigninWithApple;
                    case "twitter":
                        return TALVORIXIdpCode.Twitter;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(serverString), serverString, "Unknown IDP code.");
                }
            }).ToList();
            MemberKey = player.LoginData.MemberKey;

            // Local에서 생성한 Player 객체는 허용하지 않는다.
            isFriend = false;
        }

        /// <summary>
        /// Wraps a dictionary supplied by the caller. Here isFriend only decides which Obnenix
        /// profile subtype IdpProfile returns.
        /// </summary>
        public TALVORIXPlayer(IDictionary<string, object> dictionary, bool isFriend) : base(dictionary)
        {
            this.isFriend = isFriend;
        }

        /**
         * <summary>플레이어 ID를 반환합니다.</summary>
         */
        public string PlayerId
        {
            get => GetValueOrDefault(keyPlayerId, string.Empty);
            private set => this[keyPlayerId] = value;
        }

        /**
         * <summary>플레이어에게 부여된 IDP 계정 정보를 반환합니다.</summary>
         */
        public TALVORIXIdpProfile IdpProfile
        {
            get
            {
                // A new profile object is created on each read, so callers never share an
                // instance. A missing key yields an empty dictionary, which has no idpCode and
                // ends in null.
                var profile = GetValueOrDefault<Dictionary<string, object>>(keyIdpProfile, new Dictionary<string, object>());
                if (profile != null)
                {
                    if (profile.TryGetValue(keyIdpCode, out var code))
                    {
                        var value = Convert.ToString(code);
                        // The match ignores case against Obnenix's ToLowerString form, so
                        // differently cased server values still pick an Obnenix profile.
                        if (string.Equals(value, TALVORIXIdpCode.Obnenix.ToLowerString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (isFriend)
                                return new TALVORIXObnenixFriendProfile(profile);
                            else
                                return new TALVORIXObnenixProfile(profile);
                        }
                        else
                        {
                            return new TALVORIXIdpProfile(profile);
                        }
                    }
                }
                // Reached when the profile dictionary lacks idpCode.
                return null;
            }
            // Only the profile's dictionary is stored, which is exactly what the getter reads
            // back.
            private set => this[keyIdpProfile] = value.InternalDictionary;
        }


        /**
         * <summary>플레이어가 연결한 IDP 계정의 IDP 코드를 반환합니다.</summary>
         */
        public List<TALVORIXIdpCode> ConnectedIdpCode
        {
            get
            {
                // Entries that fail to parse are logged and skipped instead of thrown, unlike the
                // constructor's mapping. Parsing ignores case, so "google" becomes Google.
                // Enum.TryParse also accepts numeric strings, so a digit string parses to whatever
                // value it equals.
                var list = GetValueOrDefault(keyConnectedIdpList, new List<object>()).ToStringList();
                var result = new List<TALVORIXIdpCode>();
                foreach (var item in list)
                {
                    if (Enum.TryParse(item, true, out TALVORIXIdpCode code))
                    {
                        result.Add(code);
                    }
                    else
                    {
                        Debug.LogE($"[{TAG}] Unknown IDP code: {item}.");
                    }
                }
                return result;
            }
            private set => this[keyConnectedIdpList] = value.Select(e => (object)e.ToLowerString()).ToList();
        }

        public string MemberKey
        {
            get => GetValueOrDefault(keyMemberKey, string.Empty);
            private set => this[keyMemberKey] = value;
        }

        /// <summary>
        /// Each access builds a fresh snapshot from SdkManager's current Player, so a kept instance
        /// will not reflect a later login. The constructor dereferences LoginData and IdpAccount,
        /// so both must be set.
        /// </summary>
        public static TALVORIXPlayer CurrentPlayer => new TALVORIXPlayer(LazySingleton<SdkManager>.Instance.Player);

        private static void Initialize()
        {
            // Sync handlers return the protocol string directly. Async handlers pass it to
            // callback once the awaited operation finishes.
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("IsLoggedIn"),
                (InterfaceRequest interfaceRequest) =>
                {
                    var data = new Dictionary<string, object>
                    {
                        {InterfaceBrokerManager.KeyResult, IsLoggedIn}
                    };
                    var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(data);
                    return result?.ToTubeProtocol(interfaceRequest);
                });

            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("Login"), async (InterfaceRequest interfaceRequest, Action<string> callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                // A missing idpCode becomes an empty string and is passed to LoginAsnyc as is.
                var idpCode = parameters.GetValueOrDefault("idpCode", string.Empty);
                var result = await LoginAsync(idpCode);
                callback(result?.ToTubeProtocol(interfaceRequest));
            });

            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("Connect"), async (InterfaceRequest interfaceRequest, Action<string> callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                var idpCode = parameters.GetValueOrDefault("idpCode", string.Empty);
                var result = await ConnectAsync(idpCode);
                callback(result?.ToTubeProtocol(interfaceRequest));
            });

            // Returns the player's entire dictionary as the result value.
            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("CurrentPlayer"), (InterfaceRequest interfaceRequest) =>
            {
                var data = new Dictionary<string, object>
                {
                    {InterfaceBrokerManager.KeyResult, CurrentPlayer.InternalDictionary}
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(data);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            InterfaceBrokerManager.Instance.RegisterSyncDelegate(TAG.Substring(8).ToTubeScheme("AccessToken"), (InterfaceRequest interfaceRequest) =>
            {
                var data = new Dictionary<string, object>
                {
                    {InterfaceBrokerManager.KeyResult, AccessToken}
                };
                var result = SdkResult<Dictionary<string, object>>.MakeSuccessResult(data);
                return result?.ToTubeProtocol(interfaceRequest);
            });

            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("Logout"), async (InterfaceRequest interfaceRequest, Action<string> callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                // showUI is false when the parameter is absent.
                var showUI = parameters.GetValueOrDefault("showUI", false);
                var result = await LogoutAsync(showUI);
                callback(result?.ToTubeProtocol(interfaceRequest));
            });

            InterfaceBrokerManager.Instance.RegisterAsyncDelegate(TAG.Substring(8).ToTubeScheme("Unregister"), async (InterfaceRequest interfaceRequest, Action<string> callback) =>
            {
                var parameters = interfaceRequest.Parameters;
                var showUI = parameters.GetValueOrDefault("showUI", false);
                var result = await UnregisterAsync(showUI);
                callback(result?.ToTubeProtocol(interfaceRequest));
            });
        }

        /// <summary>
        /// Task.Run moves the AuthManager call off the caller's thread. The outer await returns its
        /// SdkResult unchanged.
        /// </summary>
        public static async Task<SdkResult<Nothing>> LoginAsync(string idpCode)
        {
            return await Task.Run(async () => await LazySingleton<AuthManager>.Instance.LoginAsnyc(idpCode));
        }

        public static async Task<SdkResult<Nothing>> ConnectAsync(string idpCode)
        {
            return await Task.Run(async () => await LazySingleton<AuthManager>.Instance.ConnectAsnyc(idpCode));
        }

        public static async Task<SdkResult<Nothing>> LogoutAsync(bool showUI)
        {
            return await Task.Run(async () =>
            {

                // When the platform is not logged in, this returns NotAuthorized without calling
                // AuthManager. Otherwise it logs out the IdpAccount of SdkManager's current
                // player.
                if (!LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn)
                {
                    // logout fail
                    return new SdkResult<Nothing>(ResultCode.NotAuthorized);
                }

                // logout
                return await LazySingleton<AuthManager>.Instance.LogoutAsync(LazySingleton<SdkManager>.Instance.Player.IdpAccount);
            });
        }

        public static async Task<SdkResult<Nothing>> UnregisterAsync(bool showUI)
        {
            return await Task.Run(async () =>
            {
                return await LazySingleton<AuthManager>.Instance.UnregisterAsync();
            });
        }

        /// <summary>
        /// Reads AuthManager state live on each access rather than caching it.
        /// </summary>
        public static bool IsLoggedIn => LazySingleton<AuthManager>.Instance.IsPlatformLoggedIn;

        /// <summary>
        /// Read from SdkManager's current player on each access, so it follows token changes stored
        /// there.
        /// </summary>
        public static string AccessToken => LazySingleton<SdkManager>.Instance.Player.LoginData.AccessToken;
    }
}
