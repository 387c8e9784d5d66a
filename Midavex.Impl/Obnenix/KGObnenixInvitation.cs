/*
 * KGObnenixInvitation wraps invitation-event requests: each method builds an NZSessionRequest,
 * sends it through NZCore.instance.SendRequest, and in the response turns the content into events,
 * counts, players or profiles before calling back. Senders and receivers become KGPlayer objects
 * built from a new dictionary holding a playerId and an idpProfile made from the record's
 * obnenixProfile. Most handlers catch parsing exceptions and report ClientException.
 * LoadInvitableFriendProfiles and SendInviteMessage have no catch and instead map a server error
 * code through KGObnenixUtil.ConvertErrorCode. KGObnenixEvent wraps one event record and adds
 * second names for its fields.
 */
namespace Midavex.Impl.Obnenix
{
    using System;
    using System.Collections.Generic;
    using Midavex.Base;
    using Midavex.Impl.Common;
    using Midavex.Impl.Internal;

    public class KGObnenixInvitation
    {
        static readonly string keyAppId = "appId";
        static readonly string keyUserId = "userId";
        static readonly string keyInvitationEventId = "invitationEventId";
        static readonly string keyOnlyRegistered = "onlyRegistered";
        /// <summary>
        /// The same key strings KGPlayer reads for playerId and idpProfile, so the players built
        /// below expose these values through its properties.
        /// </summary>
        static readonly string keyPlayerId = "playerId";
        static readonly string keyIdpProfile = "idpProfile";

        /// <summary>
        /// On success the list is non-null even when the server sends no events; on failure it is
        /// null. A thrown exception reports ClientException with whatever was parsed so far.
        /// </summary>
        public static void LoadEvents(Action<NZResult, List<KGObnenixEvent>> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitation.LoadEvents()");

            var request = NZSessionRequest.LoadInvitationEventRequest();
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                List<KGObnenixEvent> obnenixEventList = null;
                try
                {
                    if (result.isSuccess)
                    {
                        obnenixEventList = new List<KGObnenixEvent>();
                        // "invitationEvents" must be an object array of dictionaries; any other
                        // type makes a cast throw, which the catch below handles.
                        if (content.ContainsKey("invitationEvents") && ((object[])content["invitationEvents"]).Length > 0)
                        {
                            var eventList = ((object[])content["invitationEvents"]);
                            if (eventList != null)
                            {
                                foreach (Dictionary<string, object> item in eventList)
                                {
                                    obnenixEventList.Add(new KGObnenixEvent(item));
                                }
                            }
                        }

                        KGDebug.Debug("KGObnenixInvitation::LoadEvents result : " + obnenixEventList);
                    }
                    else
                        KGDebug.Error("KGObnenixInvitation::LoadEvents result : " + result.ToString());
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result, obnenixEventList);
            });
        }

        /// <summary>
        /// count stays 0 unless the server sends it. The unboxing cast needs a boxed int, so a
        /// boxed long or double throws InvalidCastException and the callback gets ClientException
        /// with 0.
        /// </summary>
        public static void LoadSendersCount(int eventId, Action<NZResult, int> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitation.LoadSendersCount()");

            var request = NZSessionRequest.LoadInvitationSendersCountRequest(eventId);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                int count = 0;
                try
                {
                    if (result.isSuccess)
                    {
                        if (content.ContainsKey("count"))
                        {
                            count = (int)content["count"];
                        }

                        KGDebug.Debug("KGObnenixInvitation::LoadSendersCount result : " + result.ToString());
                    }
                    else
                        KGDebug.Error("KGObnenixInvitation::LoadSendersCount result : " + result.ToString());
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result, count);
            });
        }

        /// <summary>
        /// Reads two counts under the same unboxing rule as LoadSendersCount; each missing count
        /// stays 0.
        /// </summary>
        public static void LoadReceiversCount(int eventId, Action<NZResult, int, int> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitation.LoadReceiversCount()");

            var request = NZSessionRequest.LoadInvitationReceiversCountRequest(eventId);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                int totalCount = 0;
                int registeredCount = 0;
                try
                {
                    if (result.isSuccess)
                    {
                        if (content.ContainsKey("totalCount"))
                        {
                            totalCount = (int)content["totalCount"];
                        }

                        if (content.ContainsKey("registeredCount"))
                        {
                            registeredCount = (int)content["registeredCount"];
                        }

                        KGDebug.Debug("KGObnenixInvitation::LoadReceiversCount result : " + result.ToString());
                    }
                    else
                        KGDebug.Error("KGObnenixInvitation::LoadReceiversCount result : " + result.ToString());
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result, totalCount, registeredCount);
            });
        }

        /// <summary>
        /// Each record becomes a KGPlayer whose playerId is the record's senderUserId. players is
        /// null on failure and partly filled if parsing throws.
        /// </summary>
        public static void LoadSenders(int eventId, Action<NZResult, List<KGPlayer>> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitation.LoadSenders()");

            var request = NZSessionRequest.LoadInvitationSendersRequest(eventId);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                KGDebug.Debug("content: " + content);
                List<KGPlayer> players = null;
                try
                {
                    if (result.isSuccess)
                    {
                        players = new List<KGPlayer>();
                        if (content.ContainsKey("records") && ((object[])content["records"]).Length > 0)
                        {
                            var senderDicList = ((object[])content["records"]);

                            KGDebug.Debug("senderDicList count:" + senderDicList.Length);
                            if (senderDicList != null)
                            {
                                foreach (Dictionary<string, object> senderDic in senderDicList)
                                {
                                    Dictionary<string, object> playerDic = new Dictionary<string, object>();
                                    playerDic.Add(keyPlayerId, senderDic["senderUserId"]);

                                    // A record without an "obnenixProfile" key throws
                                    // KeyNotFoundException; a present but null profile falls back
                                    // to "UNKNOWN" for nickname and image.
                                    var obnenixProfileDic = (Dictionary<string, object>)senderDic["obnenixProfile"];
                                    string nickname = obnenixProfileDic != null ? (string)obnenixProfileDic["nickname"] : "UNKNOWN" ;
                                    string profileImage = obnenixProfileDic != null ? (string)obnenixProfileDic["profileImage"] : "UNKNOWN";
                                    bool unregistered = false;
                                    // unregistered defaults to false. The profile's two flags are
                                    // passed as opposites, so an ordinary sender gets true and
                                    // then false.
                                    if (senderDic.ContainsKey("unregistered"))
                                    {
                                        unregistered = (bool)senderDic["unregistered"];
                                    }
                                    // The profile gets an empty string as its first argument
                                    // instead of an id from the record.
                                    var userProfile = new KGObnenixProfile("", nickname, profileImage, !unregistered, unregistered);

                                    playerDic.Add(keyIdpProfile, userProfile);
                                    players.Add(new KGPlayer(playerDic));
                                }
                            }
                        }

                        KGDebug.Debug("KGObnenixInvitation::LoadSenders result : " + result.ToString());
                    }
                    else
                        KGDebug.Error("KGObnenixInvitation::LoadSenders result : " + result.ToString());
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result, players);
            });
        }

        /// <summary>
        /// Splits the records: a state containing "invite" yields only a profile in the second
        /// list, and any other state yields a player in the first. Both lists are null on failure.
        /// </summary>
        public static void LoadReceivers(int eventId, Action<NZResult, List<KGPlayer>, List<KGObnenixProfile>> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitation.LoadReceivers()");

            var request = NZSessionRequest.LoadInvitationReceiversRequest(eventId);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                List<KGPlayer> players = null;
                List<KGObnenixProfile> undiscoveredFriendsProfiles = null;

                try
                {
                    if (result.isSuccess)
                    {
                        players = new List<KGPlayer>();
                        undiscoveredFriendsProfiles = new List<KGObnenixProfile>();

                        if (content.ContainsKey("records") && ((object[])content["records"]).Length > 0)
                        {
                            var receiverDicList = ((object[])content["records"]);

                            if (receiverDicList != null)
                            {
                                foreach (Dictionary<string, object> receiverDic in receiverDicList)
                                {
                                    string state = (string)receiverDic["state"];

                                    // Ordinal, case-sensitive substring test: "invited" matches,
                                    // "Invite" does not. A record with a null state throws
                                    // NullReferenceException, which turns the result into
                                    // ClientException.
                                    if (state.Contains("invite"))
                                    {
                                        var obnenixProfileDic = (Dictionary<string, object>)receiverDic["obnenixProfile"];
                                        string nickname = obnenixProfileDic != null ? (string)obnenixProfileDic["nickname"] : "UNKNOWN";
                                        string profileImage = obnenixProfileDic != null ? (string)obnenixProfileDic["profileImage"] : "UNKNOWN";
                                        // These profiles carry both flags false and no user id,
                                        // and no player is made for them.
                                        var userProfile = new KGObnenixProfile("", nickname, profileImage, false, false);

                                        undiscoveredFriendsProfiles.Add(userProfile);
                                    }
                                    else
                                    {
                                        // Built like a sender, except that playerId comes from
                                        // receiverUserId.
                                        Dictionary<string, object> playerDic = new Dictionary<string, object>();
                                        playerDic.Add(keyPlayerId, receiverDic["receiverUserId"]);

                                        var obnenixProfileDic = (Dictionary<string, object>)receiverDic["obnenixProfile"];
                                        string nickname = obnenixProfileDic != null ? (string)obnenixProfileDic["nickname"] : "UNKNOWN";
                                        string profileImage = obnenixProfileDic != null ? (string)obnenixProfileDic["profileImage"] : "UNKNOWN";
                                        bool unregistered = false;
                                        if (receiverDic.ContainsKey("unregistered"))
                                        {
                                            unregistered = (bool)receiverDic["unregistered"];
                                        }

                                        var userProfile = new KGObnenixProfile("", nickname, profileImage, !unregistered, unregistered);

                                        playerDic.Add(keyIdpProfile, userProfile);
                                        players.Add(new KGPlayer(playerDic));
                                    }
                                }
                            }
                        }

                        KGDebug.Debug("KGObnenixInvitation::LoadReceivers result : " + result.ToString());
                    }
                    else
                        KGDebug.Error("KGObnenixInvitation::LoadReceivers result : " + result.ToString());
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result, players, undiscoveredFriendsProfiles);
            });
        }

        /// <summary>
        /// recommendLimit, offset and limit go into the request as given. profiles is never null,
        /// and on a coded failure the callback gets the converted code, 0 and an empty list. There
        /// is no try here, so a bad cast or missing key throws out of this handler instead of
        /// becoming ClientException.
        /// </summary>
        public static void LoadInvitableFriendProfiles(int recommendLimit, int offset, int limit, Action<NZResult, int, List<KGObnenixProfile>> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitation.LoadInvitableFriendProfiles()");

            var request = NZSessionRequest.LoadRecommendInvitationFriendsRequest(recommendLimit, offset, limit);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                
                int totalCount = 0;
                List<KGObnenixProfile> profiles = new List<KGObnenixProfile>();

                if (result.isSuccess)
                {
                    if (content.ContainsKey("elements") && ((object[])content["elements"]).Length > 0)
                    {
                        var profileDicList = ((object[])content["elements"]);
                        KGDebug.Debug("-- elemets count:" + profileDicList.Length);
                        foreach (Dictionary<string, object> profileDic in profileDicList)
                        {
                            // Each profile is tagged with the InvitationCenterFriendRecommendation
                            // provider value.
                            profiles.Add(new KGObnenixProfile((int)KGObnenixProvider.InvitationCenterFriendRecommendation, profileDic));
                        }
                    }
                    // Convert.ToInt32 accepts any boxed numeric type, unlike the unboxing casts
                    // above, but a missing "totalCount" key throws KeyNotFoundException.
                    totalCount = Convert.ToInt32(content["totalCount"]);
                }
                else
                {
                    // A failure whose content has "code" replaces result with the converted code
                    // and returns early; "msg" must also be present or its lookup throws. Without
                    // a code, the original result goes out with 0 and the empty list.
                    if (content != null && content.ContainsKey("code"))
                    {
                        int code = (int)content["code"];
                        string msg = (string)content["msg"];

                        if (callback != null)
                            callback(new NZResult(KGObnenixUtil.ConvertErrorCode(code)), 0, profiles);
                        return;
                    }
                }

                if (callback != null)
                    callback(result, totalCount, profiles);
            });
        }

        /// <summary>
        /// profile, templateId and argumentDic go into the request as given; the callback receives
        /// only a result.
        /// </summary>
        public static void SendInviteMessage(int eventId, Dictionary<string, object> profile, string templateId, Dictionary<string, object> argumentDic, Action<NZResult> callback)
        {
            KGDebug.Debug("Impl.Obnenix.KGObnenixInvitation.SendInviteMessage()");

            var request = NZSessionRequest.SendInvitationMessageRequest(eventId, profile, templateId, argumentDic);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                
                if (result.isSuccess)
                {
                    if (callback != null)
                        callback(result);
                }
                else
                {
                    // Same error mapping as LoadInvitableFriendProfiles: a code in content becomes
                    // the reported result, otherwise the original failure is passed on.
                    if (content != null && content.ContainsKey("code"))
                    {
                        int code = (int)content["code"];
                        string msg = (string)content["msg"];
                        if (callback != null)
                            callback(new NZResult(KGObnenixUtil.ConvertErrorCode(code)));
                        return;
                    }
                    if (callback != null)
                        callback(result);
                }
            });
        }
    }

    /// <summary>
    /// Wraps the server's event dictionary itself, so the keys added in the constructor land in
    /// that dictionary.
    /// </summary>
    public sealed class KGObnenixEvent : NZObject<string, object> {

        static readonly string keyInvitationEventId = "invitationEventId";
        static readonly string keyBeginTime = "beginTime";
        static readonly string keyEndTime = "endTime";
        static readonly string keyDescription = "description";
        static readonly string keyEventId = "eventId";
        static readonly string keyStartTime = "startTime";
        static readonly string keyFinishTime = "finishTime";
        static readonly string keyEventDescription = "eventDescription";

        /// <summary>
        /// The getters read the server names invitationEventId, beginTime, endTime and description,
        /// passing 0 or null as defaults.
        /// </summary>
        public int eventId { get { return SKObjectExt.GetValueOrDefault<string, int>(this, keyInvitationEventId, 0); } }

        public long startTime { get { return SKObjectExt.GetValueOrDefault<string, long>(this, keyBeginTime, 0); } }

        public long finishTime { get { return SKObjectExt.GetValueOrDefault<string, long>(this, keyEndTime, 0); } }

        public string eventDescription { get { return SKObjectExt.GetValueOrDefault<string, string>(this, keyDescription, null); } }

        /// <summary>
        /// Copies each value under a second name (eventId, startTime, finishTime,
        /// eventDescription), so the dictionary form and its JSON carry both. Dictionary.Add throws
        /// ArgumentException if the record already has one of these names, and LoadEvents then
        /// reports ClientException.
        /// </summary>
        internal KGObnenixEvent(Dictionary<string, object> dic) : base(dic)
        {
            Add(keyEventId, eventId);
            Add(keyStartTime, startTime);
            Add(keyFinishTime, finishTime);
            Add(keyEventDescription, eventDescription);
        }
        public override string ToString()
        {
            return string.Format("<KGObnenixEvent(eventId:{0}, startTime:{1}, finishTime:{2}, eventDescription:{3})>", eventId, startTime, finishTime, eventDescription);
        }
    }
}
