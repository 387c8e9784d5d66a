using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Midavex.SDK.Obnenix;
using PlatformServer;
using UnityEngine;
using Xunit;
using Impl = Midavex.Impl;

namespace Midavex.SDK.Tests
{
    /// <summary>
    /// Obnenix players of the test app ("mina" a story user with the friends "joon", who plays, and "sora", who doesn't until
    /// she accepts an invitation), a chat, a plus-friend channel and an invitation event, added to the test server's data.
    /// </summary>
    static class SocialWorld
    {
        /// <summary>
        /// The server's social state for this data; tests read its messages, posts and images under
        /// its Lock.
        /// </summary>
        public static readonly KGSocialState Server;
        /// <summary>
        /// One client shared by every LogIn for its form posts to the sign-in page.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        static SocialWorld()
        {
            var root = SdkTestHost.Server.Data.Root;
            // The id list and the user map are created only when absent, and the client id is
            // added only once. The users, channel, chat and events are overwritten outright.
            if (!(root["obnenixClientIds"] is JsonArray keys)) root["obnenixClientIds"] = keys = new JsonArray();
            if (!keys.Any(k => (string)k == "test-js-key")) keys.Add("test-js-key");
            if (!(root["obnenixUsers"] is JsonObject users)) root["obnenixUsers"] = users = new JsonObject();
            // Friendship is listed in both directions; mina is the only story user.
            users["mina"] = JsonNode.Parse(@"{ ""id"": 3001, ""password"": ""m"", ""nickname"": ""Mina"", ""friends"": [ ""joon"", ""sora"" ], ""storyUser"": true }");
            users["joon"] = JsonNode.Parse(@"{ ""id"": 3002, ""password"": ""j"", ""nickname"": ""Joon"", ""friends"": [ ""mina"" ] }");
            users["sora"] = JsonNode.Parse(@"{ ""id"": 3003, ""password"": ""s"", ""nickname"": ""Sora"", ""friends"": [ ""mina"" ] }");
            root["obnenixPlusFriends"] = JsonNode.Parse("[ 7001 ]");
            root["obnenixChats"] = JsonNode.Parse(@"[ { ""id"": 5001, ""title"": ""Raid party"", ""members"": [ ""mina"", ""joon"" ] } ]");
            SdkTestHost.Server.Data.App("900001")["invitationEvents"] = JsonNode.Parse(@"[ { ""invitationEventId"": 11, ""description"": ""Invite friends"",
                ""maxHostRewardCount"": 1, ""hostRewardCode"": ""HOST"", ""joinRewardCode"": ""JOIN"" } ]");
            Server = KGSocialState.Of(SdkTestHost.Server.Data);
            LogIn("joon");                     // joon plays the app
        }

        /// <summary>Logs the user in as an Obnenix player: the sign-in page's tokens, then the platform login.</summary>
        public static void LogIn(string user)
        {
            // Start runs first and closes its own notices, so the login happens in a started SDK;
            // Start's result is not checked.
            SdkTestHost.Start(out _);
            // The password is the first letter of the user name, matching the data above: "m" for
            // mina.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = user, ["password"] = user.Substring(0, 1) });
            // Blocks on the post and parses its JSON answer; the access and refresh tokens go into
            // the Obnenix account.
            var auth = JsonNode.Parse(http.PostAsync(SdkTestHost.Server.Url + "/kg-obnenix/login?appKey=test-js-key", form).Result.Content.ReadAsStringAsync().Result);
            // The user's numeric id from the server data, as text: 3001 for mina.
            var id = (string)SdkTestHost.Server.Data.Root["obnenixUsers"][user]["id"].ToString();
            Impl.NZResult result = null;
            Impl.KGSession.Login(Impl.KGIdpProfile.CreateObnenixAccount(id, (string)auth["access_token"], (string)auth["refresh_token"]), r => result = r);
            // Presses OK whenever notices show, because a login can bring them up again; the loop
            // ends on the login's answer, and a timeout fails the test.
            Assert.True(SdkTestHost.Frames(() =>
            {
                if (StandInGUI.Controls.Any(c => c.kind == "button" && c.text == "OK")) StandInGUI.Press("OK");   // the notices again
                return result != null;
            }), "no login answer");
            Assert.True(result.isSuccess, "login " + result);
        }

        /// <summary>
        /// Turns a callback API into a return value. The call gets a setter, and frames run until
        /// it has stored a non-null answer, so an API that answers null fails with "no answer"
        /// after the timeout.
        /// </summary>
        public static T Answer<T>(Action<Action<T>> call) where T : class
        {
            T answer = null;
            call(a => answer = a);
            Assert.True(SdkTestHost.Frames(() => answer != null), "no answer");
            return answer;
        }

        /// <summary>
        /// A small blank texture, enough for the upload and custom-story calls.
        /// </summary>
        public static Texture2D Image() => new Texture2D(4, 4);
    }

    /// <summary>The Obnenix talk, story, guild chat and invitation jobs on the desktop, against the stand-ins.</summary>
    public class ObnenixSocialTests : IDisposable
    {
        /// <summary>
        /// The first use of SocialWorld runs its static constructor, which logs joon in before this
        /// call logs mina in.
        /// </summary>
        public ObnenixSocialTests()
        {
            SdkTestHost.Init();
            SocialWorld.LogIn("mina");
        }

        /// <summary>
        /// Waits for the logout answer so the next test's login starts from a logged-out SDK; the
        /// result is not checked.
        /// </summary>
        public void Dispose()
        {
            Impl.NZResult loggedOut = null;
            Impl.KGSession.Logout(r => loggedOut = r);
            SdkTestHost.Frames(() => loggedOut != null);
        }

        /// <summary>
        /// Fits a KGResultCallback API to Answer by forwarding each result to Answer's setter.
        /// </summary>
        static KGResult Result(Action<KGResultCallback> call) => SocialWorld.Answer<KGResult>(done => call(r => done(r)));

        [Fact]
        public void Talk_PlusFriend_IsAFriendOnceAdded()
        {
            bool? before = null, after = null;
            // Either branch yields a value, so the wait ends on any answer; the value is not
            // asserted.
            KGObnenixTalk.CheckPlusFriend(7001, (r, isFriend) => before = r.isSuccess && !isFriend ? false : (bool?)isFriend);
            Assert.True(SdkTestHost.Frames(() => before != null));
            Assert.Equal(200, Result(cb => KGObnenixTalk.AddPlusFriend(7001, cb)).code);
            // After the add, only a successful answer that also reports friendship gives true.
            KGObnenixTalk.CheckPlusFriend(7001, (r, isFriend) => after = r.isSuccess && isFriend);
            Assert.True(SdkTestHost.Frames(() => after != null));
            Assert.True(after);
            Assert.Equal(400, Result(cb => KGObnenixTalk.AddPlusFriend(7002, cb)).code);   // no such channel
        }

        [Fact]
        public void Talk_UploadGameImage_AnswersTheCdnAddressOfTheUploadedImage()
        {
            string url = null;
            // A failure still ends the wait by storing text with its code and description, which
            // the prefix check below then rejects.
            KGObnenixTalk.UploadGameImage(SocialWorld.Image(), (r, u) => url = r.isSuccess ? u : "failed " + r.code + " " + r.description);
            Assert.True(SdkTestHost.Frames(() => url != null));
            Assert.StartsWith("https://gc.kakaocdn.net/dn/", url);
            // The server must hold the upload: some stored image key ends the returned address.
            lock (SocialWorld.Server.Lock)
                Assert.Contains(SocialWorld.Server.Images.Keys, k => url.EndsWith(k));
        }

        [Fact]
        public void TalkMessage_GameMessagesToAFriendWhoPlays_OldAndNew_AreKept()
        {
            List<KGPlayer> friends = null;
            // A null list becomes empty so the wait can end; Single then requires exactly one
            // friend player.
            KGPlayer.LoadFriendPlayers((r, players) => friends = players ?? new List<KGPlayer>());
            Assert.True(SdkTestHost.Frames(() => friends != null));
            // The profile is built from the player id alone, which both message calls accept.
            var joon = new KGObnenixProfile(new Dictionary<string, object> { ["idpCode"] = "obnenix", ["playerId"] = friends.Single().playerId });
            var args = new Dictionary<string, object> { ["score"] = 42 };
#pragma warning disable CS0618
            Assert.Equal(200, Result(cb => KGObnenixTalkMessage.SendGameMessage(joon, "tpl-old", args, cb)).code);
#pragma warning restore CS0618
            Assert.Equal(200, Result(cb => KGObnenixTalkMessage.SendNewGameMessage(joon, "tpl-new", args, cb)).code);
            lock (SocialWorld.Server.Lock)
            {
                // The last two messages to joon, in send order. The older call carries template
                // version 3.5 and the newer one none; template arguments arrive as text, so 42
                // becomes "42".
                var sent = SocialWorld.Server.TalkMessages.Where(m => (string)m["receiver"] == "joon").TakeLast(2).ToList();
                Assert.Equal(new[] { "tpl-old", "tpl-new" }, sent.Select(m => (string)m["templateId"]));
                Assert.Equal(new[] { "3.5", null }, sent.Select(m => (string)m["templateVer"]));
                Assert.Equal("42", (string)sent[1]["templateArgs"]["score"]);
            }
        }

        [Fact]
        public void TalkMessage_InviteMessagesByUuid_OldAndNew_AndToAStranger_Refused()
        {
            // Sora comes from the invitable list, so her profile carries whatever the invite calls
            // read from it.
            var sora = InvitableFriends().Single(p => p.nickname == "Sora");
#pragma warning disable CS0618
            Assert.Equal(200, Result(cb => KGObnenixTalkMessage.SendInviteMessage(sora, "inv-old", null, cb)).code);
#pragma warning restore CS0618
            Assert.Equal(200, Result(cb => KGObnenixTalkMessage.SendNewInviteMessage(sora, "inv-new", null, cb)).code);
            // A uuid that belongs to none of mina's friends must be refused with 400.
            var stranger = new KGObnenixProfile(new Dictionary<string, object> { ["idpCode"] = "obnenix", ["uuid"] = "uuid-9999" });
            Assert.Equal(400, Result(cb => KGObnenixTalkMessage.SendNewInviteMessage(stranger, "inv-new", null, cb)).code);
        }

        [Fact]
        public void GroupChat_ListedChats_TakeGroupChatMessages()
        {
            List<KGObnenixTalkGroupChat> chats = null;
            int total = -1;
            // The count and the list arrive in one callback, so waiting on the list also makes
            // total ready.
            KGObnenixTalkGroupChat.LoadGroupChatList(0, 10, (r, count, list) => { total = count; chats = list; });
            Assert.True(SdkTestHost.Frames(() => chats != null));
            var chat = Assert.Single(chats);
            // Mina's only chat is 5001, with her and joon as its two members, as set in
            // SocialWorld.
            Assert.Equal((1, 5001L, "Raid party", 2), (total, chat.chatId, chat.title, chat.memberCount));
#pragma warning disable CS0618
            Assert.Equal(200, Result(cb => KGObnenixTalkMessage.SendGroupChatMessage(chat, "grp", null, cb)).code);
#pragma warning restore CS0618
            Assert.Equal(200, Result(cb => KGObnenixTalkMessage.SendNewGroupChatMessage(chat, "grp", null, cb)).code);
            // Both the older and the newer send must reach the server addressed as chat:5001.
            lock (SocialWorld.Server.Lock)
                Assert.Equal(2, SocialWorld.Server.TalkMessages.Count(m => (string)m["receiver"] == "chat:5001"));
        }

        [Fact]
        public void Story_AStoryUserPostsTemplateAndCustomStories()
        {
            bool? storyUser = null;
            // Both success and the flag are needed for true; a failure yields false and fails the
            // next assert.
            KGObnenixStory.IsObnenixStoryUser((r, isUser) => storyUser = r.isSuccess && isUser);
            Assert.True(SdkTestHost.Frames(() => storyUser != null));
            Assert.True(storyUser);
            Assert.Equal(200, Result(cb => KGObnenixStory.PostStory("st-1", "New record!", cb)).code);
            // The custom story uploads its image, so the post's imageUrl must be a key of the
            // server's images.
            Assert.Equal(200, Result(cb => KGObnenixStory.PostCustomStory(SocialWorld.Image(), "Look at this", cb)).code);
            lock (SocialWorld.Server.Lock)
            {
                // Mina's last two posts in order: the template story, then the custom one.
                var posts = SocialWorld.Server.StoryPosts.Where(p => (string)p["user"] == "mina").TakeLast(2).ToList();
                Assert.Equal(("st-1", "New record!"), ((string)posts[0]["templateId"], (string)posts[0]["content"]));
                Assert.True(SocialWorld.Server.Images.ContainsKey((string)posts[1]["imageUrl"]));
            }
        }

        [Fact]
        public void Story_ANonStoryUserIsRefused()
        {
            // Joon replaces mina for this test and is not a story user, so posting answers 403;
            // Dispose logs joon out.
            SocialWorld.LogIn("joon");
            Assert.Equal(403, Result(cb => KGObnenixStory.PostStory("st-1", "hi", cb)).code);
        }

        [Fact]
        public void GuildChat_LinksAreKept_TheNewFormWithItsLinkVersion()
        {
            // The older call records its text as extra with no link version, the newer one records
            // version 4.0, and 0 in place of 77 is refused with 400.
            Assert.Equal(200, Result(cb => KGObnenixGuildChat.SendGuildChatMessage(1, 77, 3, "raid at 9", cb)).code);
            Assert.Equal(200, Result(cb => KGObnenixGuildChat.SendNewGuildChatMessage(1, 77, 3, null, cb)).code);
            Assert.Equal(400, Result(cb => KGObnenixGuildChat.SendNewGuildChatMessage(1, 0, 3, null, cb)).code);
            lock (SocialWorld.Server.Lock)
            {
                // The test expects only the two accepted sends to be recorded, so the last two
                // entries are those.
                var sent = SocialWorld.Server.GuildMessages.TakeLast(2).ToList();
                Assert.Equal(("raid at 9", null), ((string)sent[0]["extra"], (string)sent[0]["linkVersion"]));
                Assert.Equal("4.0", (string)sent[1]["linkVersion"]);
            }
        }

        /// <summary>
        /// Waits for mina's invitable friends; the result and total are ignored, and a null list
        /// keeps the wait going until the timeout.
        /// </summary>
        static List<KGObnenixProfile> InvitableFriends()
        {
            List<KGObnenixProfile> profiles = null;
            KGObnenixInvitation.LoadInvitableFriendProfiles(1, 0, 10, (r, total, list) => profiles = list);
            Assert.True(SdkTestHost.Frames(() => profiles != null));
            return profiles;
        }

        [Fact]
        public void Invitation_InviteAFriend_WhoJoins_ThenEventsSendersReceiversHostsAndJoiners()
        {
            List<KGObnenixEvent> events = null;
            KGObnenixInvitation.LoadEvents((r, list) => events = list);
            Assert.True(SdkTestHost.Frames(() => events != null));
            // The single event is the one SocialWorld added, id 11 with its description.
            Assert.Equal((11, "Invite friends"), (Assert.Single(events).eventId, events[0].eventDescription));

            var sora = Assert.Single(InvitableFriends());                       // joon plays already
            Assert.True(sora.isRecommended);
            var sent = Result(cb => KGObnenixInvitation.SendInviteMessage(11, sora, "inv", new Dictionary<string, object> { ["name"] = "Mina" }, cb)).code;
            Assert.Equal(sent == 200 ? 200 : 4000, sent);                      // 4000: invited in an earlier run of this test
            int total = -1, joined = -1;
            // Total must be 1 whether this run or an earlier one sent the invite; joined is not
            // asserted.
            KGObnenixInvitation.LoadReceiversCount(11, (r, t, j) => { total = t; joined = j; });
            Assert.True(SdkTestHost.Frames(() => total >= 0));
            Assert.Equal(1, total);

            SocialWorld.LogIn("sora");                                          // she accepts: plays the app now
            // As sora, the senders, the host and the host list for event 11 all lead back to mina,
            // with one joiner counted.
            var senders = SocialWorld.Answer<List<KGPlayer>>(done => KGObnenixInvitation.LoadSenders(11, (r, players) => done(players)));
            Assert.Equal("Mina", Nickname(Assert.Single(senders)));
            var host = SocialWorld.Answer<KGObnenixInvitationHost>(done => KGObnenixInvitationHost.LoadInvitationHost(11, (r, h) => done(h)));
            Assert.Equal((1, "Mina"), (host.totalJoinerCount, Nickname(host.player)));
            var hosts = SocialWorld.Answer<List<KGObnenixInvitationHost>>(done => KGObnenixInvitationHost.LoadInvitationHosts(11, (r, h) => done(h)));
            Assert.Single(hosts);

            // Back as mina, the receivers, the event summary and the joiners all show sora's join,
            // with her host reward not yet given.
            SocialWorld.LogIn("mina");
            var receivers = SocialWorld.Answer<List<KGPlayer>>(done => KGObnenixInvitation.LoadReceivers(11, (r, players, invitees) => done(players)));
            Assert.Equal("Sora", Nickname(Assert.Single(receivers)));
            var invitationEvents = SocialWorld.Answer<List<KGObnenixInvitationEvent>>(done => KGObnenixInvitationEvent.LoadInvitationEvents((r, list) => done(list)));
            var ev = Assert.Single(invitationEvents);
            // The event brings back the reward codes and the cap of 1 from SocialWorld's data,
            // plus one joiner.
            Assert.Equal((11, 1, "HOST", "JOIN", 1), (ev.eventId, ev.maxHostRewardCount, ev.hostRewardCode, ev.joinRewardCode, ev.totalJoinerCount));
            var joiners = SocialWorld.Answer<List<KGObnenixInvitationJoiner>>(done => KGObnenixInvitationJoiner.LoadInvitationJoiners(11, (r, list) => done(list)));
            Assert.Equal(KGObnenixInvitationRewardState.NotRewarded, Assert.Single(joiners).hostRewardState);
            Assert.Equal("Sora", Nickname(joiners[0].player));
        }

        /// <summary>
        /// Fails the test unless the player's profile is an Obnenix one.
        /// </summary>
        static string Nickname(KGPlayer player) => Assert.IsType<KGObnenixProfile>(player.idpProfile).nickname;

        [Fact]
        public void Invitation_AFriendNotListedToTheSender_IsRefused()
        {
            // Has a member key, but an impression id that was not listed to mina, so the server
            // refuses it with 4000.
            var stranger = new KGObnenixProfile(new Dictionary<string, object> { ["idpCode"] = "obnenix", ["memberKey"] = "mk-3002", ["impressionId"] = "imp-none" });
            Assert.Equal(4000, Result(cb => KGObnenixInvitation.SendInviteMessage(11, stranger, "inv", null, cb)).code);
            var noMemberKey = new KGObnenixProfile(new Dictionary<string, object> { ["idpCode"] = "obnenix" });
            Assert.Equal(4000, Result(cb => KGObnenixInvitation.SendInviteMessage(11, noMemberKey, "inv", null, cb)).code);   // no request to send
        }
    }
}
