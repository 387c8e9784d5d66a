/*
 * Turns the host records of an invitation event into models that read fields from a string-keyed
 * dictionary, and loads them for one event ID, either as a single host or as a list. On platforms
 * other than Android and iPhone, the loaders call the Impl classes directly and rebuild each
 * result from its AsDictionary copy. On mobile, they send a request with the event ID to an
 * InterfaceBroker endpoint. A content callback parses the reply into a captured local, and the
 * result callback then passes that local to the caller. The caller therefore gets whatever the
 * content step stored, or null if it stored nothing.
 */
using Midavex.Base;
using Midavex.Impl.Obnenix;
using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;

namespace Midavex.SDK.Obnenix
{
    /// <summary>
    /// 카카오 초대하기/도와주기 이벤트의 호스트 직접 정보 모델
    /// </summary>
    public class KGObnenixInvitationHost : KGObject<string, object>
    {
        /// <summary>
        /// Keys into the backing dictionary; the player entry is itself a nested dictionary that
        /// the player property wraps in a KGPlayer.
        /// </summary>
        private static readonly string keyPlayer = "player";
        private static readonly string keyTotalJoinerCount = "totalJoinerCount";
        /// <summary>
        /// 이벤트 호스트 플레이어 정보
        /// </summary>
        /// <value>The player.</value>
        public KGPlayer player { get { var dic = this.GetValueOrDefault (keyPlayer, new Dictionary<string, object> ()); if (dic == null) return null; else return new KGPlayer(dic); }}
        /// <summary>
        /// 호스트가 도움받은 총 수.
        /// </summary>
        /// <value>The total joiner count.</value>
        public int totalJoinerCount { get { return this.GetValueOrDefault(keyTotalJoinerCount, 0); } }
        
        public override string ToString()
        {
            return string.Format("<KGObnenixInvitationHost(player:{0}, totalJoinerCount:{1})>",
                player.ToString(),
                totalJoinerCount
                );
        }
        
        /// <summary>
        /// Reports the host for one event ID; the host argument is null when none is found.
        /// </summary>
        private static void _LoadInvitationHost(int eventId, Action<KGResult, KGObnenixInvitationHost> callback)
        {
            // Shared by the closures below and left null until a non-empty host arrives, so a
            // missing host reaches the caller as null rather than as an empty model.
            KGObnenixInvitationHost invitationHost = null;
            // Anything other than Android or iPhone, such as the editor, takes the direct Impl
            // path.
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.Obnenix.KGObnenixInvitationHost.LoadInvitationHost(eventId, (result, host) =>
                {
                    // A null host from Impl skips wrapping, and the callback still runs with the
                    // result and a null host.
                    if (host != null)
                    {
                        invitationHost = new KGObnenixInvitationHost(host.AsDictionary());
                    }
                    // The Impl result is converted into the SDK's KGResult before it is passed on.
                    callback?.Invoke(new KGResult(result), invitationHost);
                });
            }
            else
            {
                // The eventId entry is the only request parameter.
                InterfaceBroker.RequestAsync("Zinny://ObnenixInvitationHost.loadInvitationHost",
                () => {
                    var param = new Dictionary<string, object>();
                    param.Add("eventId", eventId);
					return param;
                },
                content => {
                    // Both a null and an empty host dictionary map to a null host, so callers can
                    // test for null alone.
                    var invitationHostDic = ((Dictionary<string, object>)(content["invitationHost"]));
                    if (invitationHostDic == null || invitationHostDic.Count == 0)
                        invitationHost = null;
                    else
                        invitationHost = new KGObnenixInvitationHost(invitationHostDic);
                },
                result => {
                    // Runs after the content step and passes on whatever it stored; invitationHost
                    // is still null if no content was parsed.
                    callback?.Invoke(result, invitationHost);
                }
                );
            }
        }
        /// <summary>
        /// 특정 이벤트 ID의 도와주기 이벤트 호스트 정보를 조회한다.
        /// </summary>
        /// <param name="eventId">초대/도와주기 이벤트의 ID</param>
        /// <param name="callback">도와주기 이벤트 호스트 정보 조회에 대한 처리 결과를 인자값으로 하는 콜백 Action 객체. 필수</param>
        public static void LoadInvitationHost(int eventId, KGResultCallbackWithInvitationHost callback)
        {
            // Adapts the public delegate type to the Action the private loader expects.
            _LoadInvitationHost(eventId, (x, y) => { callback(x, y); });
        }
        
        
        /// <summary>
        /// List variant: every host for the event, delivered in reply order.
        /// </summary>
        private static void _LoadInvitationHosts(int eventId, Action<KGResult, List<KGObnenixInvitationHost>> callback)
        {
            // Stays null on the mobile path if no content arrives, so callers may get null instead
            // of an empty list.
            List<KGObnenixInvitationHost> invitationHosts = null;
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.Obnenix.KGObnenixInvitationHost.LoadInvitationHosts(eventId, (result, list) =>
                {
                    // On this path the list is always created, so a null or empty Impl list
                    // reaches the caller as an empty list, never null.
                    invitationHosts = new List<KGObnenixInvitationHost>();
                    if (list != null && list.Count > 0)
                    {
                        foreach (var item in list)
                        {
                            invitationHosts.Add(new KGObnenixInvitationHost(item.AsDictionary()));
                        }
                    }

                    callback?.Invoke(new KGResult(result), invitationHosts);
                });
            }
            else
            {
                InterfaceBroker.RequestAsync("Zinny://ObnenixInvitationHost.loadInvitationHosts",
                () => {
                    var param = new Dictionary<string, object>();
                    param.Add("eventId", eventId);
					return param;
                },
                content => {
                    invitationHosts = new List<KGObnenixInvitationHost>();
                    // The length check is made on an object[] view; only a non-empty array is then
                    // enumerated as dictionaries, one host per element.
                    if (((object[])content["invitationHosts"]).Length != 0) {
                        foreach (Dictionary<string, object> val0 in (Dictionary<string, object>[])content["invitationHosts"])
                        {
                            invitationHosts.Add(new KGObnenixInvitationHost(val0));
                        }
                    }
                    
                },
                result => {
                    // Passes the list built above, which is null if the content callback never
                    // ran.
                    callback?.Invoke(result, invitationHosts);
                }
                );
            }
            
        }
        /// <summary>
        /// 모든 도와주기 이벤트 호스트 정보를 조회한다.
        /// </summary>
        /// <param name="eventId">초대/도와주기 이벤트의 ID</param>
        /// <param name="callback">도와주기 이벤트 호스트 정보 목록 조회에 대한 처리 결과를 인자값으로 하는 콜백 Action 객체. 필수</param>
        public static void LoadInvitationHosts(int eventId, KGResultCallbackWithInvitationHosts callback)
        {
            // Same adapter as for the single-host loader.
            _LoadInvitationHosts(eventId, (x, y) => { callback(x, y); });
        }

		/// <summary>
		/// Internal, so models are built only from parsed dictionaries; the properties read from
		/// the dictionary passed to the base class.
		/// </summary>
		internal KGObnenixInvitationHost(Dictionary<string, object> dic) :base(dic)
		{
		}
	}
}
