#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID || UNITY_WEBGL

using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common; using static Midavex.Impl.Common.NZWWW;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Obnenix
{
    public sealed class KGObnenixInvitationJoiner : NZObject<String, object>
	{
		private static readonly String keyPlayer = "player";
		private static readonly String keyJoinTime = "joinTime";
		private static readonly String keyHostRewardCode = "hostRewardCode";
		private static readonly String keyHostRewardState = "hostRewardState";
		private static readonly String keyJoinRewardCode = "joinRewardCode";
		private static readonly String keyJoinRewardState = "joinRewardState";

        public KGPlayer player {
            get {
                Dictionary<String, object> dic = this.GetValueOrDefault<string, Dictionary<String, object>>(keyPlayer, new Dictionary<String, object>());
                return dic == null ? null : new KGPlayer (dic);
			} 
		}
        public long joinTime { get { return this.GetValueOrDefault<string, long>(keyJoinTime, 0); } }
        public string hostRewardCode { get { return this.GetValueOrDefault<string, string>(keyHostRewardCode, null); } }
        public KGObnenixInvitationRewardState hostRewardState { get { return this.GetValueOrDefault<string, KGObnenixInvitationRewardState>(keyHostRewardState, KGObnenixInvitationRewardState.KGObnenixInvitationRewardStateNotRewarded); } }
        public string joinRewardCode { get { return this.GetValueOrDefault<string, string>(keyJoinRewardCode, null); } }
        public KGObnenixInvitationRewardState joinRewardState { get { return this.GetValueOrDefault<string, KGObnenixInvitationRewardState>(keyJoinRewardState, KGObnenixInvitationRewardState.KGObnenixInvitationRewardStateNotRewarded); } }

        public override string ToString ()
		{
			return String.Format ("<KGObnenixInvitationJoiner(player:{0}, joinTime:{1}, hostRewardCode:{2}, hostRewardState:{3}, joinRewardCode:{4}, joinRewardState:{5})>",
				this.player.ToString(),
				this.joinTime,
				this.hostRewardCode,
                this.hostRewardState.ToString(),
                this.joinRewardCode,
                this.joinRewardState.ToString());
		}

		internal KGObnenixInvitationJoiner (Dictionary<String,object> dic) : base (dic) { }

		/// <summary>
		/// 게임 초대 이벤트에서 초대에 참여한 친구 목록을 확인하고, 
		/// 초대 참여자가 추가 리워드를 수령할 수 있는지 확인 하는 기능.
		/// </summary>
		/// <param name="eventId">게임 초대 이벤트 식별키</param>
		/// <param name="callback">결과 콜백</param>
		[ResponseId("invitationJoiners")]
		public static void LoadInvitationJoiners (int eventId, Action<NZResult, List<KGObnenixInvitationJoiner>> callback) {
			KGDebug.Debug ("Impl.Obnenix.KGObnenixInvitationEvent.LoadInvitationJoiners(" + eventId + ")");
            if (!NZSystemInternal.IsUnityEditor())
            {
                callback(new NZResult((int)NZResult.Code.KGPlatformUnsupport, "Not Supported on Webgl."), null);
                return;
            }

            KGPlayer.LoadFriendPlayers(delegate (NZResult playerResult, List<KGPlayer> players)
            {
                List<KGObnenixInvitationJoiner> joinerList = new List<KGObnenixInvitationJoiner>();
                if (playerResult.isSuccess)
                {
                    string url = KGObnenixHost.GameAPI + "common/v1/invitation_events/" + eventId + "/invitation_states";
                    KGObnenixRequest.Request(url, null, NZHttpMethod.Get, delegate (NZResult result, Dictionary<string, object> response)
                    {
                        if (result.isSuccess) //Success
                        {
                            if (response != null)
                            {
                                int cnt = (int)response["total_count"];
                                if (cnt == 0)
                                {
                                    callback(result, joinerList);
                                    return;
                                }

                                Dictionary<String, object>[] eventStateList = (Dictionary<String, object>[])response["invitation_states"];
                                List<String> idpIdList = new List<String>();
                                foreach (Dictionary<String, object> el in eventStateList)
                                {
                                    String userId = Convert.ToInt32(el["user_id"]).ToString();
                                    idpIdList.Add(userId);
                                }
                                KGPlayer.LoadPlayersWithIdpIds(idpIdList, delegate (NZResult idpIdResult, Dictionary<String, object> loadPlayerDic)
                                {
                                    if (idpIdResult.isSuccess) //Success
                                    {
                                        foreach (Dictionary<String, object> el in eventStateList)
                                        {
                                            string idpId = Convert.ToInt32(el["user_id"]).ToString();
                                            Dictionary<String, object> dic = new Dictionary<String, object>();
                                            int totalCnt = Convert.ToInt32(response["total_count"]);
                                            KGObnenixInvitationRewardState hostRewardState = KGObnenixInvitationRewardState.KGObnenixInvitationRewardStateNotRewarded;
                                            if (el.ContainsKey("sender_reward_state"))
                                            {
                                                if (Convert.ToString(el["sender_reward_state"]).Equals("1"))
                                                {
                                                    hostRewardState = KGObnenixInvitationRewardState.KGObnenixInvitationRewardStateNotRewarded;
                                                }
                                                else if (Convert.ToString(el["sender_reward_state"]).Equals("2"))
                                                {
                                                    hostRewardState = KGObnenixInvitationRewardState.KGObnenixInvitationRewardStateExceedRewardCount;
                                                }
                                            }
                                            KGObnenixInvitationRewardState joinRewardState = KGObnenixInvitationRewardState.KGObnenixInvitationRewardStateNotRewarded;
                                            if (el.ContainsKey("receiver_reward_state"))
                                            {
                                                if (Convert.ToString(el["receiver_reward_state"]).Equals("1")) //Not Rewarded
                                                {
                                                    joinRewardState = KGObnenixInvitationRewardState.KGObnenixInvitationRewardStateNotRewarded;
                                                }
                                                else if (Convert.ToString(el["receiver_reward_state"]).Equals("2")) //Exceed Reward Count
                                                {
                                                    joinRewardState = KGObnenixInvitationRewardState.KGObnenixInvitationRewardStateExceedRewardCount;
                                                }
                                            }

                                            if (KGPlayer.idpIdFriendPlayerDic.ContainsKey(idpId)) {
                                                Dictionary<string, object> playerDic = KGPlayer.idpIdFriendPlayerDic[idpId].AsDictionary();
                                                dic[keyPlayer] = playerDic;
                                            }
                                            else
                                            {
                                                Dictionary<String, object> playerElement = (Dictionary<String, object>)loadPlayerDic[idpId];
                                                Dictionary<String, object> idpProfileDic = new Dictionary<String, object>();
                                                idpProfileDic["idpCode"] = KGIdpCode.Obnenix;
                                                idpProfileDic["userId"] = idpId;
                                                idpProfileDic["nickname"] = Convert.ToString(el["nickname"]);
                                                idpProfileDic["thumbnailImageUrl"] = Convert.ToString(el["profile_image_url"]);
                                                playerElement["idpProfile"] = idpProfileDic;
                                                dic[keyPlayer] = playerElement;
                                            }
                                            if (el.ContainsKey("sender_reward")) dic[keyHostRewardCode] = Convert.ToString(el["sender_reward"]);
                                            dic[keyHostRewardState] = Convert.ToInt32(hostRewardState);
                                            if (el.ContainsKey("receiver_reward")) dic[keyJoinRewardCode] = Convert.ToString(el["receiver_reward"]);
                                            dic[keyJoinRewardState] = Convert.ToInt32(joinRewardState);
                                            String createAt = Convert.ToString(el["created_at"]);
                                            DateTime dt = DateTime.Parse(createAt);
                                            long joinTime = KGObnenixUtil.DateTimeToUnixTimestamp(dt);
                                            dic[keyJoinTime] = joinTime;

                                            joinerList.Add(new KGObnenixInvitationJoiner(dic));
                                        }
                                        
                                        callback(idpIdResult, joinerList);
                                    }
                                    else
                                    {
                                        callback(idpIdResult, joinerList);
                                    }
                                });
                            }
                            else
                                callback(result, joinerList);
                        }
                        else //Failure
                            callback(result, joinerList);
                    });
                }
                else
                    callback(playerResult, joinerList);
            });
        }
	}
}

#endif
