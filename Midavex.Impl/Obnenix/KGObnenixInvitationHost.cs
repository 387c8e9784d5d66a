#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID || UNITY_WEBGL

using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common; using static Midavex.Impl.Common.NZWWW;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Obnenix
{
    public sealed class KGObnenixInvitationHost : NZObject<String, object>
    {
        private static readonly string keyPlayer = "player";
        private static readonly string keyTotalJoinerCount = "totalJoinerCount";

        public KGPlayer player
        {
            get
            {
                Dictionary<String, object> dic = this.GetValueOrDefault<string, Dictionary<String, object>>(keyPlayer, new Dictionary<String, object>());
                return dic == null ? null : new KGPlayer(dic);
            }
        }

        public int totalJoinerCount { get { return this.GetValueOrDefault<string, int>(keyTotalJoinerCount, 0); } }

        public override string ToString()
        {
            return string.Format("<KGObnenixInvitationHost(player:{0}, totalJoinerCount:{1})>", this.player, this.totalJoinerCount);
        }

        internal KGObnenixInvitationHost(Dictionary<String, object> dic) : base(dic) { }

        /// <summary>
        /// 초대에 성공한 친구들이 만든 그룹 게임 초대장 링크를 통해 게임에 진입했을 때, 게임 초대 이벤트 계정을 확인하는 기능.
        /// </summary>
        /// <param name="eventId">게임 초대 이벤트 식별키</param>
        /// <param name="callback">결과 콜백</param>
        [ResponseId("invitationHost")]
        public static void LoadInvitationHost(int eventId, Action<NZResult, KGObnenixInvitationHost> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitationHost.LoadInvitationHost(" + eventId + ")");
            if (!NZSystemInternal.IsUnityEditor())
            {
                callback(new NZResult((int)NZResult.Code.KGPlatformUnsupport, "Not Supported on Webgl."), null);
                return;
            }
            KGPlayer.LoadFriendPlayers(delegate (NZResult playerResult, List<KGPlayer> players)
            {
                if (playerResult.isSuccess)
                {
                    string url = KGObnenixHost.GameAPI + "common/v1/invitation_events/" + eventId + "/invitation_sender";
                    KGObnenixRequest.Request(url, null, NZHttpMethod.Get, delegate (NZResult result, Dictionary<string, object> response)
                    {
                        if (result.isSuccess)
                        {
                            if (response != null)
                            {
                                Dictionary<String, object> hostDic = (Dictionary<String, object>)response["invitation_sender"];
                                if (hostDic != null && hostDic.ContainsKey("user_id"))
                                {
                                    int userId = Convert.ToInt32(hostDic["user_id"]);

                                    List<String> userIdList = new List<String>();
                                    userIdList.Add(userId.ToString());

                                    KGPlayer.LoadPlayersWithIdpIds(userIdList, delegate (NZResult idpIdResult, Dictionary<String, object> loadPlayerDic)
                                    {
                                        if (idpIdResult.isSuccess)
                                        {
                                            Dictionary<String, object> playerDic = KGPlayer.idpIdFriendPlayerDic[userId.ToString()].AsDictionary();
                                            Dictionary<String, object> dic = new Dictionary<String, object>();
                                            int totalCnt = Convert.ToInt32(hostDic["total_receivers_count"]);
                                            if (playerDic != null)
                                            {
                                                dic[keyPlayer] = playerDic;
                                                dic[keyTotalJoinerCount] = totalCnt;
                                            }
                                            else
                                            {
                                                Dictionary<String, object> playerElement = (Dictionary<String, object>)loadPlayerDic[userId.ToString()];
                                                Dictionary<String, object> idpProfileDic = new Dictionary<String, object>();
                                                idpProfileDic["idpCode"] = KGIdpCode.Obnenix;
                                                idpProfileDic["userId"] = userId.ToString();
                                                idpProfileDic["nickname"] = Convert.ToString(hostDic["nickname"]);
                                                idpProfileDic["thumbnailImageUrl"] = Convert.ToString(hostDic["profile_image_url"]);
                                                playerElement["idpProfile"] = idpProfileDic;
                                                dic[keyPlayer] = playerElement;
                                                dic[keyTotalJoinerCount] = totalCnt;
                                            }
                                        
                                            KGObnenixInvitationHost host = new KGObnenixInvitationHost(dic);
                                            callback(idpIdResult, host);
                                        }
                                        else
                                        {
                                            callback(idpIdResult, null);
                                        }
                                    });
                                }
                                else
                                {
                                    callback(result, new KGObnenixInvitationHost(new Dictionary<String, object>()));
                                }
                            }
                            else
                                callback(result, null);
                        }
                        else
                            callback(result, null);
                    });
                }
                else
                    callback(playerResult, null);
            });
        }


        /// <summary>
        /// 초대에 성공한 친구들이 만든 그룹 게임 초대장 링크를 통해 게임에 진입했을 때, 게임 초대 이벤트 계정을 확인하는 기능.
        /// </summary>
        /// <param name="eventId">게임 초대 이벤트 식별키</param>
        /// <param name="callback">결과 콜백</param>
        [ResponseId("invitationHosts")]
        public static void LoadInvitationHosts(int eventId, Action<NZResult, List<KGObnenixInvitationHost>> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitationHost.LoadInvitationHosts(" + eventId + ")");
            if (!NZSystemInternal.IsUnityEditor())
            {
                callback(new NZResult((int)NZResult.Code.KGPlatformUnsupport, "Not Supported on Webgl."), null);
                return;
            }
            KGPlayer.LoadFriendPlayers(delegate (NZResult playerResult, List<KGPlayer> players)
            {
                List<KGObnenixInvitationHost> hostList = new List<KGObnenixInvitationHost>();
                if (playerResult.isSuccess)
                {
                    string url = KGObnenixHost.GameAPI + "common/v1/invitation_events/" + eventId + "/invitation_sender_list";
                    KGObnenixRequest.Request(url, null, NZHttpMethod.Get, delegate (NZResult result, Dictionary<string, object> response)
                    {
                        if (result.isSuccess) // Success
                        {
                            KGDebug.Verbose("KGObnenixRequest.Request: " + response);
                            if (response != null)
                            {
                                // sender_list가 없을 경우 
                                object[] objList = (object[])response["invitation_sender_list"];
                                if (objList.Length == 0)
                                {
                                    KGDebug.Verbose("KGObnenixRequest.list: " + objList);
                                    callback(result, hostList);
                                    return;
                                }

                                Dictionary<String, object>[] senderList = (Dictionary<String, object>[])response["invitation_sender_list"];
                                List<String> idpIdList = new List<String>();
                                foreach (Dictionary<String, object> el in senderList)
                                {
                                    String userId = Convert.ToInt32(el["user_id"]).ToString();
                                    idpIdList.Add(userId);
                                }
                                KGPlayer.LoadPlayersWithIdpIds(idpIdList, delegate (NZResult idpIdResult, Dictionary<String, object> loadPlayerDic)
                                {
                                    if (idpIdResult.isSuccess)
                                    {
                                        foreach (Dictionary<String, object> el in senderList)
                                        {
                                            string idpId = ((int)el["user_id"]).ToString();
                                            Dictionary<string, object> playerDic = KGPlayer.idpIdFriendPlayerDic[idpId].AsDictionary();
                                            Dictionary<String, object> dic = new Dictionary<String, object>();
                                            int totalCnt = (int)el["total_receivers_count"];
                                            if (playerDic != null) 
                                            {
                                                dic[keyPlayer] = playerDic;
                                                dic[keyTotalJoinerCount] = totalCnt;
                                            }
                                            else
                                            {
                                                Dictionary<String, object> playerElement = (Dictionary<String, object>)loadPlayerDic[idpId];
                                                Dictionary<String, object> idpProfileDic = new Dictionary<String, object>();
                                                idpProfileDic["idpCode"] = KGIdpCode.Obnenix;
                                                idpProfileDic["userId"] = idpId;
                                                idpProfileDic["nickname"] = (String)el["nickname"];
                                                idpProfileDic["thumbnailImageUrl"] = (String)el["profile_image_url"];
                                                playerElement["idpProfile"] = idpProfileDic;
                                                dic[keyPlayer] = playerElement;
                                                dic[keyTotalJoinerCount] = totalCnt;
                                            }
                                            hostList.Add(new KGObnenixInvitationHost(dic));
                                        }

                                        callback(idpIdResult, hostList);
                                    }
                                    else
                                    {
                                        callback(idpIdResult, null);
                                    }
                                });
                            }
                            else
                                callback(result, null);
                        }
                        else // Failure
                            callback(result, null);
                    });
                }
                else
                    callback(playerResult, null);
            });
        }
    }
}

#endif
