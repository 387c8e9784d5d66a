using System;
using System.Collections.Generic;
using UnityEngine;

using Midavex.Base;
using Midavex.Impl;
using Midavex.SDK.Internal;

using System.Linq;

namespace Midavex.SDK.Obnenix
{
    /// <summary>
    /// 초대 이벤트 결과 조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="events"></param>
    public delegate void KGResultCallbackWithEvents(KGResult result, List<KGObnenixEvent> events);

    /// <summary>
    /// 초대 보낸 사람  조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="players"></param>
    public delegate void KGResultCallbackWithSenders(KGResult result, List<KGPlayer> players);

    /// <summary>
    /// 리워드를 받기 위해 초대한 친구 조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="joiners"></param>
    /// <param name="invitees"></param>
    public delegate void KGResultCallbackWithReceivers(KGResult result, List<KGPlayer> joiners, List<KGObnenixProfile> invitees);

    /// <summary>
    /// 초대 보낸 사람 카운트 조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="count"></param>
    public delegate void KGResultCallbackWithSendersCount(KGResult result, int count);

    /// <summary>
    /// 리워드를 받기 위해 초대한 친구 조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="totalReceiversCount"></param>
    /// <param name="joinersCount"></param>
    public delegate void KGResultCallbackWithReceiversCount(KGResult result, int totalReceiversCount, int joinersCount);

    /// <summary>
    /// 초대 가능한 친구목록 조회 콜백
    /// </summary>
    /// <param name="result"></param>
    /// <param name="totalCount"></param>
    /// <param name="obnenixProfiles"></param>
    public delegate void KGResultCallbackWithObnenixProfiles(KGResult result, int totalCount, List<KGObnenixProfile> obnenixProfiles);

    /**
     * @~english
     * @brief   KGObnenixInvitation
     * 
     * @see		KGObnenixEvent
     * 
     * @~korean
     * @brief   KGObnenixInvitation
     * 
     * @see     KGObnenixEvent
     */
    public class KGObnenixInvitation : KGObject<string, object>
    {
        /// <summary>
        /// Loads the invitation events. On the impl route the events list is built afresh from the
        /// impl list; on the device route it is parsed from the "invitationEvents" array in the
        /// response content.
        /// </summary>
        private static void _LoadEvents(Action<KGResult, List<KGObnenixEvent>> callback) {
            // Shared by the delegates below; it stays null until a handler builds it, so the
            // device callback receives null if no content was parsed.
            List<KGObnenixEvent> events = null;

            // Any platform other than iPhone and Android, for example the Unity editor or a
            // desktop player, takes the impl route.
            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
            {
				Midavex.Impl.Obnenix.KGObnenixInvitation.LoadEvents(delegate(NZResult result, List<Midavex.Impl.Obnenix.KGObnenixEvent> eventList) {
					if(callback != null)
	                {
		                // The list is built only when a callback exists, since nothing else reads
		                // it; a null eventList still yields an empty list, not null.
		                events = new List<KGObnenixEvent>();
						if(eventList != null)
						{
							foreach(Midavex.Impl.Obnenix.KGObnenixEvent info in eventList)
							{
								events.Add(new KGObnenixEvent(info.AsDictionary()));
							}
						}

	                    // The impl result is copied into an SDK KGResult through its dictionary
	                    // form, so callers never see NZResult.
	                    callback(new KGResult(result.AsDictionary()), events);
	                }
				});
			}
			else
			{
				InterfaceBroker.RequestAsync ("Zinny://ObnenixInvitation.loadEvents",
	                delegate {
	                    return new Dictionary<string, object> ();
	                },
	                delegate(Dictionary<string, object> content) {
	                    events = new List<KGObnenixEvent>();
	                    // The array is cast to object[] only to test its length; an empty array
	                    // skips the loop and leaves an empty, non-null list.
	                    if(((object[])content["invitationEvents"]).Length != 0)
	                    {
	                        foreach (Dictionary<string, object> info in (Dictionary<string, object>[])content["invitationEvents"]) 
	                        {
	                            events.Add(new KGObnenixEvent(info));
	                        }
	                    }
	                },
	                delegate(KGResult result) {
	                    // Runs with whatever the content delegate left in events, which is null if
	                    // that delegate did not run.
	                    if(callback != null)
	                        callback(result, events);
	                });
			}
        }


        /// <summary>
        /// Adapts the public delegate type to the Action the private method takes; a null callback
        /// is accepted because both layers check for it.
        /// </summary>
        public static void LoadEvents(KGResultCallbackWithEvents callback)
        {
            _LoadEvents(delegate(KGResult x, List<KGObnenixEvent> y) {
                if(callback != null)
                    callback(x, y);
            });
        }


        /// <summary>
        /// Same two routes as _LoadEvents, with eventId forwarded to the impl call or sent as the
        /// "eventId" request parameter.
        /// </summary>
        private static void _LoadSenders(int eventId, Action<KGResult, List<KGPlayer>> callback)
        {
            List<KGPlayer> senders = null;

            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
            {
                Midavex.Impl.Obnenix.KGObnenixInvitation.LoadSenders(eventId, delegate(NZResult result, List<Midavex.Impl.KGPlayer> senderList) {
                    // Unlike _LoadEvents, the list is created before the callback check, though it
                    // is still only handed to a non-null callback.
                    senders = new List<KGPlayer>();
                    if(callback != null)
                    {
                        // The null-coalescing fallback lets a null senderList produce an empty
                        // senders list instead of throwing in foreach.
                        foreach(Midavex.Impl.KGPlayer info in senderList ?? new List<Midavex.Impl.KGPlayer>())
                        {
                            senders.Add(new KGPlayer(info.AsDictionary()));
                        }

                        callback(new KGResult (result.AsDictionary()), senders);
                    }
                });
			}
			else
			{
				InterfaceBroker.RequestAsync ("Zinny://ObnenixInvitation.loadSenders",
	                delegate {
	                    return new Dictionary<string, object> () {
		                    {"eventId", eventId},
		                };
	                },
	                delegate(Dictionary<string, object> content) {
	                    senders = new List<KGPlayer>();
	                    // Senders are read from the "invitationSenders" key; a zero-length array
	                    // leaves senders empty.
	                    if(((object[])content["invitationSenders"]).Length != 0)
	                    {
	                        foreach (Dictionary<string, object> info in (Dictionary<string, object>[])content["invitationSenders"]) 
	                        {
	                            senders.Add(new KGPlayer(info));
	                        }
	                    }
	                },
	                delegate(KGResult result) {
	                    if(callback != null)
	                        callback(result, senders);
	                });
			}
        }

        public static void LoadSenders(int eventId, KGResultCallbackWithSenders callback)
        {
            _LoadSenders(eventId, delegate(KGResult x, List<KGPlayer> y) {
                if(callback != null)
                    callback(x, y);
            });
        }


        /// <summary>
        /// Builds two lists, players who joined and invited profiles, and hands both to the
        /// callback in that order.
        /// </summary>
        private static void _LoadReceivers(int eventId, Action<KGResult, List<KGPlayer>, List<KGObnenixProfile>> callback) 
        {
            List<KGPlayer> joiners = null;
            List<KGObnenixProfile> invitees = null;

            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
            {
                Midavex.Impl.Obnenix.KGObnenixInvitation.LoadReceivers(eventId, delegate(NZResult result, List<Midavex.Impl.KGPlayer> joinersList, List<Midavex.Impl.KGObnenixProfile> inviteesList) {
                    if(callback != null)
                    {
                        joiners = new List<KGPlayer>();
                        // Both impl lists get the same empty-list fallback, so a null joiners list
                        // and a null invitees list each become empty lists.
                        foreach(Midavex.Impl.KGPlayer info in joinersList ?? new List<Midavex.Impl.KGPlayer>())
                        {
                            joiners.Add(new KGPlayer(info.AsDictionary()));
                        }

                        invitees = new List<KGObnenixProfile>();
                        foreach(Midavex.Impl.KGObnenixProfile info in inviteesList ?? new List<Midavex.Impl.KGObnenixProfile>())
                        {
                            invitees.Add(new KGObnenixProfile(info.AsDictionary()));
                        }

                        callback(new KGResult (result.AsDictionary()), joiners, invitees);
                    }
                });
			}
			else
			{
				InterfaceBroker.RequestAsync ("Zinny://ObnenixInvitation.loadReceivers",
	                delegate {
	                    return new Dictionary<string, object> () {
		                    {"eventId", eventId},
	                    };
	                },
	                delegate(Dictionary<string, object> content) {
	                    joiners = new List<KGPlayer>();
	                    // The "joiners" and "invitees" arrays are each checked and parsed on their
	                    // own, so one being empty does not affect the other.
	                    if(((object[])content["joiners"]).Length != 0)
	                    {
	                        foreach (Dictionary<string, object> info in (Dictionary<string, object>[])content["joiners"]) 
	                        {
	                            joiners.Add(new KGPlayer(info));
	                        }
	                    }

	                    invitees = new List<KGObnenixProfile>();
	                    if(((object[])content["invitees"]).Length != 0)
	                    {
	                        foreach (Dictionary<string, object> info in (Dictionary<string, object>[])content["invitees"]) 
	                        {
	                            invitees.Add(new KGObnenixProfile(info));
	                        }
	                    }
	                },
	                delegate(KGResult result) {
	                    // If no content was parsed, both lists reach the callback as null.
	                    if(callback != null)
	                        callback(result, joiners, invitees);
	                });
			}

        }

        public static void LoadReceivers(int eventId, KGResultCallbackWithReceivers callback)
        {
            _LoadReceivers(eventId, delegate(KGResult x, List<KGPlayer> y, List<KGObnenixProfile> z) {
                if(callback != null)
                    callback(x, y, z);
            });
        }


        /// <summary>
        /// Returns a single count of senders for the event; count starts at 0 and keeps it when
        /// nothing sets it.
        /// </summary>
        private static void _LoadSendersCount(int eventId, Action<KGResult, int> callback)
        {
            int count = 0;

            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
            {
                Midavex.Impl.Obnenix.KGObnenixInvitation.LoadSendersCount(eventId, delegate(NZResult result, int senderCount) {
                    if(callback != null)
                    {
                        // Copied into the shared local only for symmetry with the device route;
                        // the impl value is passed on unchanged.
                        count = senderCount;

                        callback(new KGResult (result.AsDictionary()), count);
                    }
                });
			}
			else
			{
				InterfaceBroker.RequestAsync ("Zinny://ObnenixInvitation.loadSendersCount",
	                delegate {
	                    return new Dictionary<string, object> () {
		                    {"eventId", eventId},
	                    };
	                },
	                delegate(Dictionary<string, object> content) {
	                    // A null "count" leaves the value at 0. Convert.ToInt32 accepts boxed
	                    // long, double or numeric string values, for example a boxed long 3
	                    // becomes 3, and throws OverflowException for values outside the int
	                    // range.
	                    if(content["count"] != null)
	                        count = Convert.ToInt32(content["count"]);
	                },
	                delegate(KGResult result) {
	                    if(callback != null)
	                        callback(result, count);
	                });
			}
        }

        public static void LoadSendersCount(int eventId, KGResultCallbackWithSendersCount callback)
        {
            _LoadSendersCount(eventId, delegate(KGResult x, int y) {
                if(callback != null)
                    callback(x, y);
            });
        }


        /// <summary>
        /// Yields the total number of receivers and how many of them joined; both locals default to
        /// 0 on the device route.
        /// </summary>
        private static void _LoadReceiversCount(int eventId, Action<KGResult, int, int> callback)
        {
            int totalReceiversCount = 0;
            int joinersCount = 0;

            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
            {
                // The impl route passes its two counts straight to the callback without touching
                // the shared locals.
                Midavex.Impl.Obnenix.KGObnenixInvitation.LoadReceiversCount(eventId, delegate(NZResult result, int totalCount, int totalJoinersCount) {
                    if(callback != null)
                    {
                        callback(new KGResult (result.AsDictionary()), totalCount, totalJoinersCount);
                    }
                });
			}
			else
			{
				InterfaceBroker.RequestAsync ("Zinny://ObnenixInvitation.loadReceiversCount",
	                delegate {
	                    return new Dictionary<string, object> () {
		                    {"eventId", eventId},
	                    };
	                },
	                delegate(Dictionary<string, object> content) {
	                    // Each count key is checked for null separately, so a missing
	                    // "joinersCount" leaves joinersCount at 0 even when "totalReceiversCount"
	                    // is set.
	                    if(content["totalReceiversCount"] != null)
	                        totalReceiversCount = Convert.ToInt32(content["totalReceiversCount"]);
	                    
	                    if(content["joinersCount"] != null)
	                        joinersCount = Convert.ToInt32(content["joinersCount"]);
	                },
	                delegate(KGResult result) {
	                    if(callback != null)
	                        callback(result, totalReceiversCount, joinersCount);
	                });
			}
        }

        public static void LoadReceiversCount(int eventId, KGResultCallbackWithReceiversCount callback)
        {
            _LoadReceiversCount(eventId, delegate(KGResult x, int y, int z) {
                if(callback != null)
                    callback(x, y, z);
            });
        }


        /// <summary>
        /// Pages through invitable friend profiles. recommendLimit, offset and limit are forwarded
        /// unchanged on both routes, with no range check here; the callback gets the total count
        /// and the profiles of the page.
        /// </summary>
        private static void _LoadInvitableFriendProfiles(int recommendLimit, int offset, int limit, Action<KGResult, int, List<KGObnenixProfile>> callback)
        {
            int totalCount = 0;
            List<KGObnenixProfile> obnenixProfiles = null;

            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
            {
                Midavex.Impl.Obnenix.KGObnenixInvitation.LoadInvitableFriendProfiles(recommendLimit, offset, limit, delegate(NZResult result, int count, List<Midavex.Impl.KGObnenixProfile> profileList) {
                    if(callback != null)
                    {
                        // Each impl profile is rebuilt as an SDK KGObnenixProfile from its
                        // dictionary form.
                        obnenixProfiles = new List<KGObnenixProfile>();
                        foreach(Midavex.Impl.KGObnenixProfile info in profileList)
                        {
                            obnenixProfiles.Add(new KGObnenixProfile(info.AsDictionary()));
                        }

                        callback(new KGResult (result.AsDictionary()), count, obnenixProfiles);
                    }
                });
			}
			else
			{
				InterfaceBroker.RequestAsync ("Zinny://ObnenixInvitation.loadInvitableFriendProfiles",
	                delegate {
	                    return new Dictionary<string, object> () {
		                    {"recommendLimit", recommendLimit},
		                    {"offset", offset},
		                    {"limit", limit},
	                    };
	                },
	                delegate(Dictionary<string, object> content) {
	                    obnenixProfiles = new List<KGObnenixProfile>();
	                    // Profiles come from the "obnenixProfiles" array; an empty array leaves an
	                    // empty list.
	                    if(((object[])content["obnenixProfiles"]).Length != 0)
	                    {
	                        foreach (Dictionary<string, object> info in (Dictionary<string, object>[])content["obnenixProfiles"]) 
	                        {
	                            obnenixProfiles.Add(new KGObnenixProfile(info));
	                        }
	                    }

	                    // A null "totalCount" leaves the total at 0 while any parsed profiles are
	                    // still delivered.
	                    if(content["totalCount"] != null) 
	                        totalCount = Convert.ToInt32(content["totalCount"]);
	                },
	                delegate(KGResult result) {
	                    if(callback != null)
	                        callback(result, totalCount, obnenixProfiles);
	                });
			}
        }
        
        public static void LoadInvitableFriendProfiles(int recommendLimit, int offset, int limit, KGResultCallbackWithObnenixProfiles callback)
        {
            _LoadInvitableFriendProfiles(recommendLimit, offset, limit, delegate(KGResult x, int y, List<KGObnenixProfile> z) {
                if(callback != null)
                    callback(x, y, z);
            });
        }
        

        /// <summary>
        /// Sends an invite for an event to one profile using a message template. obnenixProfile is
        /// dereferenced through AsDictionary on both routes, so it must not be null.
        /// </summary>
        private static void _SendInviteMessage(int eventId, KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, Action<KGResult> callback) 
        {

            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
            {
                // The impl route receives argumentDic as given, while the device route converts it
                // through FormatArgs first.
                Midavex.Impl.Obnenix.KGObnenixInvitation.SendInviteMessage(eventId, obnenixProfile.AsDictionary(), templateId, argumentDic, delegate(NZResult result) {
                    if(callback != null)
                    {
                        callback(new KGResult (result.AsDictionary()));
                    }
                });
			}
			else
			{
				// This request uses only a parameter builder and a result delegate, since the
				// callback receives nothing but the KGResult.
				InterfaceBroker.RequestAsync ("Zinny://ObnenixInvitation.sendInviteMessage",
	                delegate {
	                    // The profile travels as its dictionary form and the template arguments as
	                    // string-to-string pairs.
	                    return new Dictionary<string, object> () {
		                    {"obnenixProfile", obnenixProfile.AsDictionary()},
		                    {"templateId", templateId},
		                    {"eventId", eventId},
		                    {"argumentDic", FormatArgs(argumentDic)},
	                    };
	                },
	                delegate(KGResult result) {
	                    if(callback != null)
	                        callback(result);
	                });
			}
        }

        public static void SendInviteMessage(int eventId, KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, KGResultCallback callback)
        {
            _SendInviteMessage(eventId, obnenixProfile, templateId, argumentDic, delegate(KGResult x) {
                if(callback != null)
                    callback(x);
            });
        }

        /// <summary>
        /// Turns template arguments into string values for the device request. A null map becomes
        /// an empty map. On iPhone, keys not starting with "$" are wrapped, so "name" becomes
        /// "${name}" while "$level" is kept as is; on other platforms keys are kept as they are.
        /// Every value must be non-null, since ToString is called on each.
        /// </summary>
        private static Dictionary<string, string> FormatArgs(Dictionary<string, object> args)
        {
            if(args == null)
                return new Dictionary<string, string>();

            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Dictionary<string, string> r = new Dictionary<string, string>();
                foreach(KeyValuePair<string, object> x in args)
                {
                    // When both "name" and "${name}" are present, they map to the same key and the
                    // later one in enumeration order overwrites the earlier through the indexer.
                    if(!x.Key.StartsWith("$"))
                        r["${" + x.Key + "}"] = x.Value.ToString();
                    else
                        r[x.Key] = x.Value.ToString();
                }

                return r;
            }
            else
                return args.ToDictionary(x => x.Key, y => y.Value.ToString());
        }

        /// <summary>
        /// Wraps a raw dictionary through the KGObject base; being internal, only code in this
        /// assembly can create instances.
        /// </summary>
        internal KGObnenixInvitation(Dictionary<string, object> dic) : base(dic)
        {
        }
    }
}
