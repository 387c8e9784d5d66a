using Midavex.Base;
using Midavex.Impl;
using Midavex.Internal;
using Midavex.SDK;
using Midavex.SDK.Internal;
using KGJson = Midavex.Base.KGJson;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Midavex.SDK
{
    /**
     * @if English
     * @brief Class that provides player-related information.
     * @elseif Korean
     * @brief 플레이어 관련 정보를 제공하는 클래스
     * @endif
     */
    [Serializable]
    public class KGPlayer : KGObject<string, object>
    {
        /// <summary>
        /// These keys index the underlying KGObject data and must match the field names in the
        /// player payload; a key that does not match makes its getter fall back to its default.
        /// </summary>
        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyIdpProfile = "idpProfile";
        private static readonly string keyCustomProperty = "customProperty";
        private static readonly string keyIsOnline = "isOnline";

        /**
         * @if English
         * @brief Game’s unique user identifier
         * @elseif Korean
         * @brief 게임의 유니크 유저 식별자
         * @endif
         */
        public string playerId
        {
            get
            {
                // Returns null when the payload has no playerId entry.
                return this.GetValueOrDefault(keyPlayerId, (string)null);
            }
        }

        /**
         * @if English
         * @brief Profile of IDP logged in by player
         * @elseif Korean
         * @brief 플레이어가 로그인한 IDP의 프로필
         * @endif
         */
        public KGIdpProfile idpProfile
        {
            get
            {
                // An absent idpProfile entry yields the empty default dictionary, and an empty
                // entry is treated the same way, so both return null instead of a profile; only a
                // non-empty dictionary reaches KGIdpProfile.CreateProfile.
                var value = this.GetValueOrDefault<string, Dictionary<string, object>>(keyIdpProfile, new Dictionary<string, object>());
                if (value.Count == 0)
                    return null;

                return KGIdpProfile.CreateProfile(value);
            }
        }

        /**
         * @if English
         * @brief 서버에서 관리되는 JSON형식의 데이터. 고객 키와 밸류로 저장관리.
         * @elseif Korean
         * @brief 서버에서 관리되는 JSON 형식의 데이터. 고객 키와 value로 저장관리.
         * @endif
         */
        internal Dictionary<string, object> customProperty
        {
            get
            {
                // An absent key gives the empty default dictionary.
                Dictionary<string, object> result = this.GetValueOrDefault<string, Dictionary<string, object>>(keyCustomProperty, new Dictionary<string, object>());
                // If the lookup still yields null, a fresh empty dictionary is returned, so this
                // getter never returns null; GetCustomProperty and ToString rely on that.
                if (result == null)
                    return new Dictionary<string, object>();

                return result;
            }
        }

        /**
         * @if English
         * @brief True if the player is online.
         * @elseif Korean
         * @brief 플레이어가 온라인 상태이면 True.
         * @endif
         */
        public bool isOnline
        {
            get
            {
                // False when the payload has no isOnline entry, so a missing flag reads as
                // offline.
                return this.GetValueOrDefault<string, bool>(keyIsOnline, false);
            }
        }

        private class NZPlayerResultCode
        {
            public static readonly int PlayerPunishment = 461;
            public static readonly int PlayerUnregistered = 463;
        }

        internal KGPlayer()
        {

        }

        /// <summary>
        /// Wraps one payload dictionary; both load paths build every parsed player through this
        /// constructor.
        /// </summary>
        internal KGPlayer(Dictionary<string, object> dic) : base(dic)
        {

        }

        public override string ToString()
        {
            // customProperty is serialized with KGJson so its entries print as JSON; a null
            // idpProfile prints as nothing, because string.Format writes null arguments as empty
            // text.
            return string.Format("<KGPlayer(playerId:{0}, idpProfile:{1}, customProperty:{2}, isOnline:{3})>",
                                 this.playerId,
                                 this.idpProfile,
                                 KGJson.ObjectToJson(customProperty),
                                 this.isOnline);
        }

        /**
         * @if English
         * @brief It is CustomProperty that is unique to a player.
         * Up to 10 pieces can be registered as a pair of Key and Value.
         *
         * @param key
         * t can register up to 20 characters.
         * @param value
         * It can register up to 500 characters.
         *
         * @return
         *In case of success, the value is inserted.  Otherwise, null is returned.
         *
         * @elseif Korean
         * @brief 플레이어 고유한 정보인 CustomProperty이다.  key와 value 쌍으로하여 10개까지 등록가능함.
         *
         * @param key
         * 20자까지 등록할 수 있다.
         * @param value
         * 500자까지 등록할 수 있다.
         *
         * @return
         * 성공인경우 value값이들어있다.  아니면 null이 return된다.
         *
         * @endif
         */
        public string GetCustomProperty(string key)
        {
            // customProperty already turns a missing property map into an empty one, so an unknown
            // key is answered with null by the ContainsKey check below.
            Dictionary<string, object> cp = this.customProperty;
            if (cp == null)
                return null;

            if (!cp.ContainsKey(key))
                return null;

            // The stored value is cast, not converted, so a non-string value such as a number
            // throws InvalidCastException instead of returning null.
            return (string)cp[key];
        }

        #region API

        /// <summary>
        /// Shared body of LoadFriendPlayers: fetches the friend players and reports a KGResult plus
        /// a list, choosing the Impl or the bridge path by platform.
        /// </summary>
        private static void _LoadFriendPlayers(Action<KGResult, List<KGPlayer>> callback)
        {

            using (var _log = new Midavex.Internal.Logger())
            {
                // Captured by the lambdas below; on the bridge path it stays null unless the
                // content handler runs, so a request without content passes null rather than an
                // empty list.
                List<KGPlayer> playerList = null;
                // Every platform except Android and iPhone, the editor included, takes this local
                // branch.
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    // Impl players are rebuilt as SDK players by a JSON round trip: the output of
                    // AsJson(true) is parsed back into a dictionary, and the KGPlayer constructor
                    // wraps that dictionary.
                    Impl.KGPlayer.LoadFriendPlayers((result, players) =>
                    {
                        KGDebug.Verbose("[LoadFriendPlayers]: " + result);
                        // Created before the count check, so this path always hands the callback a
                        // non-null list, which is empty when there are no friends.
                        playerList = new List<KGPlayer>();
                        if (players != null && players.Count > 0)
                        {
                            foreach (Impl.KGPlayer item in players)
                            {
                                // A player whose JSON fails to convert is logged and skipped; with
                                // three friends and one bad entry, the callback still gets the
                                // other two.
                                try
                                {
                                    Dictionary<string, object> dic = KGJson.JsonToObject<Dictionary<string, object>>(item.AsJson(true));
                                    playerList.Add(new KGPlayer(dic));
                                }
                                catch (Exception e)
                                {
                                    KGDebug.Verbose("Exception: " + e);
                                }

                            }
                        }
                        // The Impl result is wrapped in a KGResult, so both paths report the same
                        // result type.
                        callback(new KGResult(result), playerList);
                    });
                    // Returning here keeps the bridge request below from also being sent on this
                    // platform.
                    return;
                }
                // The friend request takes no arguments, so the parameter builder returns an empty
                // dictionary.
                InterfaceBroker.RequestAsync("Zinny://Player.loadFriendPlayers", delegate ()
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {};
                    return parameters;
                }, delegate (Dictionary<string, object> content)
                {
                    playerList = new List<KGPlayer>();
                    // The bridge sends players as an object array whose elements are each one
                    // player dictionary; a null or empty array leaves the list empty but non-null.
                    object[] objArray = (object[])content["players"];
                    if (objArray != null && objArray.Length != 0)
                    {
                        foreach (Dictionary<string, object> dic in objArray)
                        {
                            playerList.Add(new KGPlayer(dic));
                        }
                    }
                }, delegate (KGResult result)
                {
                    // A null callback is skipped on this path.
                    if (callback != null)
                        callback(result, playerList);
                });
             }
        }
        
        /**
         * @if English
         * @brief Get a list of friend information playing game
         *
         * @return
         * <the list of current IDP friends in the case of a successful player list a. Other failure KGResult It returns a class.>
         *
         * @elseif Korean
         * @brief 게임을 플레이하는 친구 정보 목록을 가져온다.
         *
         * @return
         * <성공시에는, 현재 idp 친구들의 플레이어 목록がinput되어있다.  그외는 실패 KGResult class를 return한다.>
         * @endif
         */
        public static void LoadFriendPlayers(KGResultWithPlayersCallback callback)
        {
            // Adapts the public callback type to the Action signature of the shared body; callback
            // must be non-null, because the adapter invokes it directly.
            _LoadFriendPlayers(delegate (KGResult x, List<KGPlayer> y)
            {
                callback.Invoke(x, y);
            });
        }

        /// <summary>
        /// Fetches the players for the given IDs and reports them as a map from playerId to player,
        /// with the same platform split as the friend loader.
        /// </summary>
        private static void _LoadPlayers(List<string> playerIds, Action<KGResult, Dictionary<string, KGPlayer>> callback)
        {
            using (var _log = new Midavex.Internal.Logger())
            {
                // Null until one of the handlers below builds the map.
                Dictionary<string, KGPlayer> players = null;
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    Impl.KGPlayer.LoadPlayers(playerIds, (result, loadPlayers) =>
                    {
                        // Always a new map, so the local path reports an empty map rather than
                        // null when nothing comes back.
                        players = new Dictionary<string, KGPlayer>();
                        if (loadPlayers != null && loadPlayers.Count > 0)
                        {
                            foreach(string playerId in loadPlayers.Keys)
                            {
                                // Keys come from the Impl dictionary and so are unique, which
                                // keeps Add from throwing; the Impl player's AsDictionary output
                                // becomes the new player's data.
                                players.Add(playerId, new KGPlayer(loadPlayers[playerId].AsDictionary()));
                            }
                        }

                        callback(new KGResult(result), players);
                    });
                    return;
                }
                InterfaceBroker.RequestAsync ("Zinny://Player.loadPlayers", delegate ()
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object> ();
                    // The ID list goes to the bridge as given, with no check here on its length or
                    // on duplicate IDs.
                    parameters.Add("playerIds", playerIds);
                    return parameters;
                }, delegate (Dictionary<string, object> content)
                {
                    players = new Dictionary<string, KGPlayer> ();
                    // On this path players arrive as a dictionary keyed by playerId, not as the
                    // array the friend request uses, and each value must be a player dictionary
                    // for the cast to succeed.
                    Dictionary<string, object> playerDic = (Dictionary<string, object>)content["players"];
                    if (playerDic != null && playerDic.Count > 0)
                    {
                        foreach (string playerId in playerDic.Keys)
                        {
                            KGPlayer player = new KGPlayer((Dictionary<string, object>)playerDic[playerId]);
                            players.Add(playerId, player);
                        }
                    }
                }, delegate (KGResult result)
                {
                    if (callback != null)
                        callback(result, players);
                });
            }

        }

        /**
         * @if English
         * @brief It is a method to request player information corresponding to playerId.
         *
         * @param playerIds
         * It can only be requested up to 30 IDs.  No duplicate ids.
         * @return
         * <In case of success, the player map list is returned, and if it fails, the KGResult class is returned.>
         *
         * @elseif Korean
         * @brief playerId에 해당하는 플레이어 정보를 요청하는 메서드이다.
         *
         * @param playerIds
         * id는 30개까지 요청할 수 있다.  중복 id는 없어야함.
         * @return
         * <성공시에는, 플레이어 map 리스트가 return되고, 실패시에는 KGResult class가 return된다.>
         *
         * @endif
         */
        public static void LoadPlayers(List<string> playerIds, KGResultWithPlayerMapCallback callback)
        {
            // Same adapter pattern as LoadFriendPlayers; callback must be non-null.
            _LoadPlayers(playerIds, delegate (KGResult x, Dictionary<string, KGPlayer> y)
            {
                callback.Invoke(x, y);
            });
        }

#endregion
    }

    /**
     * @if English
     * @brief Promotion 클래스.
     * @elseif Korean
     * @brief Promotion 클래스.
     * @endif
     */
    [Serializable]
    public sealed class KGPromotion : KGObject<string, object>
    {
        /**
         * @if English
         * @brief Show active event Promotion.
         *
         * @param callback
         * Request Callback
         *
         * @details
         * - Parameters : Result of show starting promotion popups. (KGResult)
         * - Parameters : deepLinkUrl
         * - Message: In case of failure, RESULT code and message
         *
         * @elseif Korean
         * @brief 진행 중인 이벤트 프로모션을 보여준다.
         *
         * @param callback
         * 요청 콜백
         *
         * @details
         * - 파라미터: {@link KGResult} 시작 프로모션 팝업 보여주기 결과
         * - 파라미터: deepLinkUrl
         * - 메세지: 실패 시 결과 코드, 메세지
         * @endif
         */
        private static void _ShowStartingPromotionPopups(Action<KGResult, string> callback)
        {
            using (var _log = new Midavex.Internal.Logger())
            {
                // Holds the deep link taken from the bridge content; it stays null when no content
                // arrives.
                string deepLinkUrl = null;
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    // The Impl call already supplies the URL, so only its result needs wrapping.
                    Impl.Unity.KGPromotion.ShowStartingPromotionPopups((result, url) =>
                    {
                        callback(new KGResult(result), url);
                    });
                    return;
                }
                InterfaceBroker.RequestAsync("Zinny://Promotion.showStartingPromotionPopups", delegate ()
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {};
                    return parameters;
                }, delegate (Dictionary<string, object> content)
                {
                    // A missing deepLinkUrl key makes the dictionary indexer throw, while a null
                    // value simply leaves the URL null.
                    deepLinkUrl = (string)content["deepLinkUrl"];
                }, delegate (KGResult result)
                {
                    if (callback != null)
                        callback(result, deepLinkUrl);
                });
            }
        }

        /// <summary>
        /// Public entry point; it wraps the callback as an Action in the same way as the player
        /// loaders.
        /// </summary>
        public static void ShowStartingPromotionPopups(KGResultWithDeepLinkUrlCallback callback)
        {
            _ShowStartingPromotionPopups(delegate (KGResult x, string y)
            {
                callback.Invoke(x, y);
            });
        }

        /// <summary>
        /// Keys into the promotion payload; portrait and landscape image URLs are stored under the
        /// vertical and horizontal key names.
        /// </summary>
        private static readonly string keySequence = "seq";
        private static readonly string keyName = "name";
        private static readonly string keyBeginTime = "beginTime";
        private static readonly string keyEndTime = "endTime";
        private static readonly string keyLinkUrl = "linkUrl";
        private static readonly string keyPortraitImageUrl = "verticalImageUrl";
        private static readonly string keyLandscapeImageUrl = "horizontalImageUrl";
        private static readonly string keyApplyType = "applyType";

        public int sequence
        {
            get
            {
                // -1 marks a payload without a sequence number.
                return this.GetValueOrDefault<string, int>(keySequence, -1);
            }
        }

        public string name
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyName, (string)null);
            }
        }

        public long beginTime
        {
            get
            {
                // -1 is returned when the payload has no beginTime; endTime below uses the same
                // sentinel.
                return this.GetValueOrDefault<string, long>(keyBeginTime, -1);
            }
        }

        public long endTime
        {
            get
            {
                return this.GetValueOrDefault<string, long>(keyEndTime, -1);
            }
        }

        public string linkUrl
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyLinkUrl, (string)null);
            }
        }

        public string portraitImageUrl
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyPortraitImageUrl, (string)null);
            }
        }

        public string landscapeImageUrl
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyLandscapeImageUrl, (string)null);
            }
        }

        public KGPromotionApplyType applyType
        {
            get
            {
                // Defaults to KGPromotionApplyType.None when the payload has no applyType.
                return this.GetValueOrDefault<string, KGPromotionApplyType>(keyApplyType, KGPromotionApplyType.None);
            }
        }

        /// <summary>
        /// Only the loaders in this class construct promotions, each from one payload dictionary.
        /// </summary>
        internal KGPromotion(Dictionary<string, object> dic) : base(dic)
        {

        }

        /**
         * @if English
         * @brief Show finished event promotion. Callback Parameters are as follows: (KGResult) result, (string) deepLinkUrl
         *
         * @param callback
         * Request Callback
         *
         * @details
         * 1) Parameters: (KGResult) result
         * 2) Parameters: (string) deepLinkUrl
         * 3) Message: RESULT code and message in case of failure.
         *
         * @elseif Korean
         * @brief 종료된 이벤트 프로모션을 보여준다.
         *
         * @param callback
         * 요청 콜백
         *
         * @details
         * - 파라미터: {@link KGResult} 결과
         * - 파라미터: deepLinkUrl
         * - 메시지: 실패 시 결과 코드, 메시지
         * 
         * @endif
         */
        private static void _ShowEndingPromotionPopup(Action<KGResult, string> callback)
        {
            using (var _log = new Midavex.Internal.Logger())
            {
                // Same flow as the starting popups, but the bridge method is
                // showEndingPromotionPopup in the singular, while the public wrapper below is
                // ShowEndingPromotionPopups.
                string deepLinkUrl = null;
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    Impl.Unity.KGPromotion.ShowEndingPromotionPopup((result, url) =>
                    {
                        callback(new KGResult(result), url);
                    });
                    return;
                }
                InterfaceBroker.RequestAsync("Zinny://Promotion.showEndingPromotionPopup", delegate ()
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {};
                    return parameters;
                }, delegate (Dictionary<string, object> content)
                {
                    deepLinkUrl = (string)content["deepLinkUrl"];
                }, delegate (KGResult result)
                {
                    if (callback != null)
                        callback(result, deepLinkUrl);
                });
            }
        }

        public static void ShowEndingPromotionPopups(KGResultWithDeepLinkUrlCallback callback)
        {
            _ShowEndingPromotionPopup(delegate (KGResult x, string y)
            {
                callback.Invoke(x, y);
            });
        }

        /**
         * @if English
         * @brief Load promotions thread
         * @param type
         * Type of promotion
         * @param callback
         * Request Callback
         *
         * @details
         * 1) Parameter: {@link KGResult} result
         * 2) Parameter: Promsion List
         * 3) Message: In case of failure, RESULT code, message
         * @else
         * @brief 프로모션을 불러오는 스레드
         * @param type
         * 프로모션 타입
         * @param callback
         * 요청 콜백
         *
         * @details
         * 1) 파라미터: {@link KGResult} 결과
         * 2) 파라미터: 프로모션 리스트
         * 3) 메시지: 실패 시, 결과 코드, 메시지
         * @endif
         */
        private static void _LoadPromotions(KGPromotionType type, Action<KGResult, List<KGPromotion>> callback)
        {
            // Uses the resolver form of InterfaceBroker.Request: the content handler turns the
            // payload into a list and passes it to resolver, and callback is handed straight to
            // the broker. There is no platform branch here, so every platform uses the bridge.
            InterfaceBroker.Request<List<KGPromotion>>("Zinny://Promotion.loadPromotions", delegate ()
            {
                // The promotion type is sent as its enum member name exactly as ToString returns
                // it, with no lower-casing, unlike the push options below.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    {
                        "promotionType",
                        type.ToString()
                    }
                };
                return parameters;
            }, delegate (Dictionary<string, object> contents, Action<List<KGPromotion>> resolver)
            {
                List<KGPromotion> promotions = new List<KGPromotion>();
                // promotions must be present as an object array; a zero-length array skips the
                // loop and still resolves an empty list.
                if (((object[])contents["promotions"]).Length != 0)
                {
                    foreach (Dictionary<string, object> promotionJson in (object[])contents["promotions"])
                    {
                        promotions.Add(new KGPromotion(promotionJson));
                    }
                }
                // On this path resolver always receives a list, never null.
                resolver.Invoke(promotions);
            }, callback);
        }

        private static void LoadPromotions(KGPromotionType type, Action<KGResult, List<KGPromotion>> callback)
        {
            _LoadPromotions(type, callback);
        }

        /**
         * @if English
         * @brief Load Ending Promotion.
         * @param callback
         * Request Callback
         *
         * @elseif Korean
         * @brief 종료된 이벤트의 프로모션을 불러온다.
         * @param callback
         * 요청 콜백
         * @endif
         *
         */
        private static void _LoadEndingPromotion(Action<KGResult, KGPromotion> callback)
        {
            // Also bridge-only, and sends no parameters.
            InterfaceBroker.Request<KGPromotion>("Zinny://Promotion.loadEndingPromotion", delegate ()
            {
                return new Dictionary<string, object>();
            }, delegate (Dictionary<string, object> contents, Action<KGPromotion> resolver)
            {
                // A missing key and a null value both resolve to null, so callers must check the
                // promotion for null.
                if (contents.ContainsKey("promotion") && contents["promotion"] != null)
                {
                    resolver(new KGPromotion((Dictionary<string, object>)contents["promotion"]));
                }
                else
                {
                    resolver(null);
                }

            }, callback);
        }

        private static void LoadEndingPromotion(Action<KGResult, KGPromotion> callback)
        {
            _LoadEndingPromotion(callback);
        }

        /**
         * @if English
         * @brief Perform the hint action in Promotion data
         * @param callback
         * Request Callback
         *
         * @elseif Korean
         * @brief 프로모션 데이터에서 힌트액션 수행
         * @param callback
         * 요청 콜백
         * @endif
         */
        private Midavex.Base.Unity.KGFuture<KGResult> _Apply(Action<KGResult> callback)
        {
            using (var _log = new Midavex.Internal.Logger())
            {
                // Sends this promotion's full data dictionary back through the bridge and returns
                // the KGFuture from RequestAsync.
                return InterfaceBroker.RequestAsync("Zinny://Promotion.apply", delegate ()
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        {
                            "promotion",
                            this.AsDictionary()
                        }
                    };
                    return parameters;
                }, callback);
            }
        }

        private void Apply(Action<KGResult> callback)
        {
            // Runs _Apply through Async.RunAsync and discards its future, so the outcome reaches
            // the caller only through callback.
            Midavex.SDK.Internal.Async.RunAsync(delegate ()
            {
                _Apply(callback);
            });
        }
    }
    
    /**
     * @if English
     * @brief Class that provides functions related to Push.
     * @elseif Korean
     * @brief Push에 관련된 기능을 제공하는 클래스
     * @endif
     */
    public sealed class KGPush
    {
        /**
         * @if English
         * @brief Check the Push setting value.
         * @param pushOption
         * Option to check
         * @return
         * In the case of success If the setting value is true, return true; otherwise, return false.
         *
         * @elseif Korean
         * @brief Push 설정값을 확인한다.
         * @param pushOption
         * 확인할 옵션
         * @return
         * 성공인 경우 설정값이 true이면 true를 반환하고, 그렇지않으면 false를 return한다.
         * @endif
         */
        public static bool IsEnablePush(KGPushOption pushOption)
        {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                // Starts as Ad and switches only for Night, so locally every option other than
                // Night is checked as Ad.
                Impl.KGPushOption option = Impl.KGPushOption.Ad;
                if (pushOption.Equals(KGPushOption.Night))
                {
                    option = Impl.KGPushOption.Night;
                }
                return Impl.KGPush.IsEnablePush(option);
            }
            
            // RequestGet returns the value directly; the option is sent as its lower-cased enum
            // name, so KGPushOption.Night becomes "night".
            var t = InterfaceBroker.RequestGet<bool>("Zinny://Push.isEnablePush", new Dictionary<string, object>
            {
                {
                    "pushOption",
                    pushOption.ToString().ToLower()
                }
            });
            return t;
        }

        /**
         * @if English
         * @brief On / Off of Push function.
         * @param pushOption
         * Option to switch on / off of Push
         * @param enable
         * on/off Set whether to turn off the Push function, and if "true", it means to turn on.
         * @return
         * Return the result of the Push function on / off (KGResult) Task.
         *
         * @elseif Korean
         * @brief Push 기능의 On/Off.
         * @param pushOption
         * Push의 On/Off를 전환할 옵션
         * @param enable
         * on/off Push 기능 껐다 켰다 설정하는 값으로 "true"이면 켜는 것을 의미한다.
         * @return
         * Push 기능 On/off 결과에 대한 (KGResult) Task 를 반환한다.
         * @endif
         */
        private static Midavex.Base.Unity.KGFuture<KGResult> _EnablePush(KGPushOption pushOption, bool enable, Action<KGResult> callback)
        {
            using (var _log = new Midavex.Internal.Logger())
            {
                return InterfaceBroker.RequestAsync("Zinny://Push.enablePush", delegate ()
                {
                    // Uses the same lower-cased option name as IsEnablePush, plus the requested on
                    // or off state as a bool.
                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        {
                            "pushOption",
                            pushOption.ToString().ToLower()
                        },
                        {
                            "enable",
                            enable
                        }
                    };
                    return parameters;
                }, callback);
            }
        }

        public static void EnablePush(KGPushOption pushOption, bool enable, KGResultCallback callback)
        {
            // The mapped option is used only on the local branch; the bridge path sends
            // pushOption's own name.
            Midavex.Impl.KGPushOption option = Midavex.Impl.KGPushOption.Ad;
            if (pushOption.Equals(KGPushOption.Night))
            {
                option = Impl.KGPushOption.Night;
            }

            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                // The Impl NZResult is converted through KGResult's public constructor.
                Impl.KGPush.EnablePush(option, enable, delegate (NZResult enableResult)
                {
                    callback(new KGResult(enableResult));
                });
                return;
            }

            // callback must be non-null, because the adapter invokes it directly.
            _EnablePush(pushOption, enable, delegate (KGResult x)
            {
                callback.Invoke(x);
            });
        }
    }
}
