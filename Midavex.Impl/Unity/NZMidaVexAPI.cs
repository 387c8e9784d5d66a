/*
 * Answers profile, friend and chat queries from JSON strings stored in PlayerPrefs, and answers
 * message-sending calls with immediate success. The Request methods queue their work on the main
 * thread through NZCore's async manager, so their callback runs after the method has returned;
 * each one parses its PlayerPrefs entry afresh, wraps it in the matching NZObnenix type and
 * reports result code 200. The send and dialog methods skip the queue and call back at once with
 * 200 and true, without reading their other arguments. Friend and chat lists are paged with offset
 * and limit over the whole stored list.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Unity
{
    public class NZMidaVexAPI
    {
        public static NZObnenixUserProfile userProfile
        {
            get
            {
                // The key is read on every get, so each access builds a new profile object from
                // the current PlayerPrefs value; "_" is the default when the key is absent.
                var jsonString = PlayerPrefs.GetString("NZ_ObnenixMockup_me", "_");
                var dic = KGJson.JsonToObject<Dictionary<string, object>>(jsonString);
                return new NZObnenixUserProfile(dic);
            }
        }

        [ResponseId("userProfile")]
        public static void RequestMe(Action<NZResult, NZObnenixUserProfile> callback)
        {
            NZCore.instance.asyncManager.QueueOnMainThread(() =>
            {
                var jsonString = PlayerPrefs.GetString("NZ_ObnenixMockup_me", "_");
                var dic = KGJson.JsonToObject<Dictionary<string, object>>(jsonString);
                var profile = new NZObnenixUserProfile(dic);
                callback.Invoke(new NZResult(200), profile);
            });
        }

        [ResponseId("talkProfile")]
        public static void RequestTalkProfile(Action<NZResult, NZObnenixTalkProfile> callback)
        {
            NZCore.instance.asyncManager.QueueOnMainThread(() =>
            {
                var jsonString = PlayerPrefs.GetString("NZ_ObnenixMockup_talkProfile", "_");
                var dic = KGJson.JsonToObject<Dictionary<string, object>>(jsonString);
                var profile = new NZObnenixTalkProfile(dic);
                callback.Invoke(new NZResult(200), profile);
            });
        }

        public static void RequestInvitableFriends(int offset, int limit, Action<NZResult, NZObnenixFriendsResponse> callback)
        {
            NZCore.instance.asyncManager.QueueOnMainThread(() =>
            {
                var jsonString = PlayerPrefs.GetString("NZ_ObnenixMockup_invitableFriends", "_");
				var friends = KGJson.JsonToObject<List<object>>(jsonString);
                var response = new NZObnenixFriendsResponse();
                // totalCount is the size of the whole stored list, not of the page: with 25 stored
                // friends, offset 10 and limit 10 give totalCount 25 and entries 10 through 19.
                response.totalCount = (int)friends.Count;
                response.friendInfoList = new List<NZObnenixFriendInfo>();
				// Skip and Take clamp at the ends: an offset at or past the end gives an empty
				// page, a non-positive offset starts at the first entry, and a non-positive limit
				// gives no entries. Each element must be a Dictionary<string, object>, or the cast
				// throws InvalidCastException.
				foreach (var friend in friends.Skip(offset).Take(limit))
				{
					response.friendInfoList.Add(new NZObnenixFriendInfo((Dictionary<string, object>)friend));
				}

                KGDebug.Verbose(KGJson.ObjectToJson(response));
                callback.Invoke(new NZResult(200), response);
            });
        }

        public static void RequestRegisteredFriends(int offset, int limit, Action<NZResult, NZObnenixFriendsResponse> callback)
        {
            NZCore.instance.asyncManager.QueueOnMainThread(() =>
            {
                var jsonString = PlayerPrefs.GetString("NZ_ObnenixMockup_registeredFriends", "_");
				var friends = KGJson.JsonToObject<List<object>>(jsonString);
                var response = new NZObnenixFriendsResponse();
                // Same paging rules as RequestInvitableFriends, applied to the registeredFriends
                // entry.
                response.totalCount = (int)friends.Count;
                response.friendInfoList = new List<NZObnenixFriendInfo>();
				foreach (var friend in friends.Skip(offset).Take(limit))
				{
					response.friendInfoList.Add(new NZObnenixFriendInfo((Dictionary<string, object>)friend));
				}

                KGDebug.Verbose(KGJson.ObjectToJson(response));
                callback.Invoke(new NZResult(200), response);
            });
        }

        public static void RequestMultiChatList(int offset, int limit, Action<NZResult, NZObnenixChatResponse> callback)
        {
            NZCore.instance.asyncManager.QueueOnMainThread(() =>
            {
                var jsonString = PlayerPrefs.GetString("NZ_ObnenixMockup_multichatList", "_");
				var chats = KGJson.JsonToObject<List<object>>(jsonString);
                var response = new NZObnenixChatResponse();
                // Chats are paged the same way: totalCount counts every stored chat, and each
                // entry must be a Dictionary<string, object>.
                response.totalCount = (int)chats.Count;
                response.chatInfoList = new List<NZObnenixChatInfo>();
				foreach (var chat in chats.Skip(offset).Take(limit))
				{
					response.chatInfoList.Add(new NZObnenixChatInfo((Dictionary<string, object>)chat));
				}

                KGDebug.Verbose(KGJson.ObjectToJson(response));
                callback.Invoke(new NZResult(200), response);
            });
        }

        [ResponseId("result")]
        public static void RequestSendInviteMessage(NZObnenixFriendInfo obnenixFriendInfo, string templateId, Dictionary<string, string> args,
            Action<NZResult, bool> callback)
        {
            // Runs the callback at once on the caller's thread, unlike the queued Request methods,
            // and does not use the friend, template or args parameters.
            callback(new NZResult(200), true);
        }

        [ResponseId("result")]
        public static void RequestSendGameMessage(NZObnenixFriendInfo obnenixFriendInfo, string templateId, Dictionary<string, string> args,
            Action<NZResult, bool> callback)
        {
            callback(new NZResult(200), true);
        }

        [ResponseId("result")]
        public static void RequestSendRecommendedInviteMessage(NZObnenixFriendInfo obnenixFriendInfo, string templateId, Dictionary<string, string> args,
            Action<NZResult, bool> callback)
        {
            callback(new NZResult(200), true);
        }

        [ResponseId("result")]
        public static void RequestSendMultiChatMessage(NZObnenixChatInfo obnenixChatInfo, string templateId, Dictionary<string, string> args,
            Action<NZResult, bool> callback)
        {
            callback(new NZResult(200), true);
        }

        [ResponseId("result")]
        public static void ShowMessageBlockDialog(Action<NZResult, bool> callback)
        {
            callback(new NZResult(200), true);
        }
    }
}
