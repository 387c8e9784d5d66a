/*
 * Drives each player job end to end. Every test builds a PlayerHost, logs in as a guest or through
 * a sign-in dialog the test plays, and makes MILATRA calls through the blocking helpers. It then
 * checks both the SDK's view (MILATRAPlayer) and the server's records (host.State). The server
 * state is what proves side effects such as revoked tokens, deleted players, stored talk messages
 * and logs. Restart tests call NewEditorSession and then host.Start on the same host, so the
 * server data survives while the SDK starts over.
 */
using System.Collections.Generic;
using System.Linq;
using MidaVex.API;
using MidaVex.Editor.Core.Server.WebSocket;
using UnityEditor;
using Xunit;
using static MidaVex.Editor.Tests.PlayerHost;

namespace MidaVex.Editor.Tests
{
    // The player jobs of the runtime's MILATRA* calls, served by the editor SDK against the stand-in platform and sign-in services.
    public class PlayerJobTests
    {
        [Fact]
        public void GuestLogin_GivesThePlayerAndItsToken()
        {
            // using disposes the host at the end, which resets the SDK for the next test.
            using var host = new PlayerHost();

            Assert.Equal(MILATRAResultCode.Success, LoginGuest().Code);

            Assert.True(MILATRAPlayer.IsLoggedIn);
            var player = MILATRAPlayer.CurrentPlayer;
            Assert.Equal(MILATRAIdpCode.Guest, player.IdpProfile.IdpCode);
            Assert.Equal(new[] { MILATRAIdpCode.Guest }, player.ConnectedIdpList);
            // The SDK's token must be the one the server issued for this player, found among all
            // tokens by PlayerId.
            Assert.Equal(host.State.Tokens.Single(t => t.PlayerId == player.PlayerId).AccessToken, MILATRAPlayer.AccessToken);
        }

        [Fact]
        public void Login_WithoutIdp_ShowsTheList_ObnenixSignIn_ThenLogout()
        {
            using var host = new PlayerHost();

            // Login without an IdP first shows a list: the first action checks its items and picks
            // obnenix, and the second fills the sign-in page.
            var login = WithDialogs(cb => MILATRAPlayer.Login(cb), () =>
            {
                Assert.Equal(new[] { "guest", "obnenix", "facebook" }, EditorNativeDialogs.Current.Items);
                EditorNativeDialogs.Pick("obnenix");
            }, SignIn("alice", "a-pw"));

            Assert.Equal(MILATRAResultCode.Success, login.Code);
            var profile = Assert.IsType<MILATRAObnenixProfile>(MILATRAPlayer.CurrentPlayer.IdpProfile);
            // The uuid follows the seed id: alice has id 1001, so her uuid is uuid-1001, as bob's
            // 1002 gives uuid-1002 in the talk test.
            Assert.Equal("uuid-1001", profile.Uuid);
            Assert.Equal(new[] { MILATRAIdpCode.Obnenix }, MILATRAPlayer.CurrentPlayer.ConnectedIdpList);

            Assert.Equal(MILATRAResultCode.Success, Logout().Code);
            Assert.False(MILATRAPlayer.IsLoggedIn);
            Assert.Empty(host.State.Tokens);                       // revoked
        }

        [Fact]
        public void FacebookLogin_SignsInThroughItsPage()
        {
            using var host = new PlayerHost();

            // Facebook goes straight to its sign-in page; carol's seed id "2001" comes back as
            // IdpUserId.
            var login = WithDialogs(cb => MILATRAPlayer.Login(MILATRAIdpCode.Facebook, cb), SignIn("carol", "c-pw"));

            Assert.Equal(MILATRAResultCode.Success, login.Code);
            Assert.Equal(MILATRAIdpCode.Facebook, MILATRAPlayer.CurrentPlayer.IdpProfile.IdpCode);
            Assert.Equal("2001", MILATRAPlayer.CurrentPlayer.IdpProfile.IdpUserId);
        }

        [Fact]
        public void Connect_AddsObnenixToTheGuest_AndOnlyOnce()
        {
            using var host = new PlayerHost();
            // The guest's id is kept to show that connecting adds an IdP to the same player
            // instead of making a new one.
            LoginGuest();
            var playerId = MILATRAPlayer.CurrentPlayer.PlayerId;

            var connect = WithDialogs(cb => MILATRAPlayer.Connect(MILATRAIdpCode.Obnenix, cb), SignIn("alice", "a-pw"));

            Assert.Equal(MILATRAResultCode.Success, connect.Code);
            Assert.Equal(playerId, MILATRAPlayer.CurrentPlayer.PlayerId);
            Assert.Equal(new[] { MILATRAIdpCode.Guest, MILATRAIdpCode.Obnenix }, MILATRAPlayer.CurrentPlayer.ConnectedIdpList);
            // After the connect, the profile reported is the new IdP's, while ConnectedIdpList
            // keeps the guest first.
            Assert.Equal(MILATRAIdpCode.Obnenix, MILATRAPlayer.CurrentPlayer.IdpProfile.IdpCode);
            // Plain Call is used because no dialog is played for the second connect of an IdP
            // already connected; it answers InvalidParameter.
            Assert.Equal(MILATRAResultCode.InvalidParameter, Call(cb => MILATRAPlayer.Connect(MILATRAIdpCode.Obnenix, cb)).Code);
        }

        [Fact]
        public void Start_LogsInAgainFromTheSavedAccount()
        {
            using var host = new PlayerHost();
            LoginGuest();
            var playerId = MILATRAPlayer.CurrentPlayer.PlayerId;

            // Simulates a restart: the SDK is cleared, but the server and the saved account stay,
            // and Start alone must log the same player back in.
            NewEditorSession();
            host.Start();

            Assert.True(MILATRAPlayer.IsLoggedIn);
            Assert.Equal(playerId, MILATRAPlayer.CurrentPlayer.PlayerId);
        }

        [Fact]
        public void Unregister_DeletesThePlayer_AndLogsOut()
        {
            using var host = new PlayerHost();
            LoginGuest();
            var playerId = MILATRAPlayer.CurrentPlayer.PlayerId;

            Assert.Equal(MILATRAResultCode.Success, Call(cb => MILATRAPlayer.Unregister(false, cb)).Code);

            Assert.False(MILATRAPlayer.IsLoggedIn);
            // The server record must be gone, not only the local session.
            Assert.False(host.State.Players.ContainsKey(playerId));
            LoginGuest();
            Assert.NotEqual(playerId, MILATRAPlayer.CurrentPlayer.PlayerId);    // the same device is a new player
        }

        [Fact]
        public void Leaderboard_RanksTwoPlayersScores()
        {
            using var host = new PlayerHost();
            LoginGuest();
            var guest = MILATRAPlayer.CurrentPlayer.PlayerId;
            // The guest scores 1200 and sets class=mage as a ranking property; alice later reaches
            // 1400 from 900 plus an accumulated 500, so she ranks first.
            Assert.Equal(MILATRAResultCode.Success, Call(cb => MILATRALeaderboard.SubmitScore("stage1", null, 1200, cb)).Code);
            Call(cb => MILATRALeaderboard.SetProperties(null, new Dictionary<string, string> { ["class"] = "mage" }, cb));
            Logout();
            // Logging out between players makes each score land under its own player id.
            LoginObnenix("alice", "a-pw");
            var alice = MILATRAPlayer.CurrentPlayer.PlayerId;
            Call(cb => MILATRALeaderboard.SubmitScore("stage1", null, 900, cb));
            Call(cb => MILATRALeaderboard.AccumulateScore("stage1", null, 500, cb));

            var rankings = Call<MILATRALeaderboard.MILATRARankingsResponse>(cb => MILATRALeaderboard.Rankings("stage1", null, 0, 1, 10, cb)).Content;
            var mine = Call<MILATRALeaderboard.MILATRAMyRankingResponse>(cb => MILATRALeaderboard.MyRanking("stage1", null, 0, cb)).Content;
            // Asks for the two players by id; they come back in rank order, alice first.
            var players = Call<List<MILATRARankingInfo>>(cb => MILATRALeaderboard.PlayerRankings("stage1", 0, new List<string> { guest, alice }, cb)).Content;

            // A sequence of tuples compares id, score and rank at once: alice 900+500=1400 at rank
            // 1, the guest 1200 at rank 2.
            Assert.Equal(new[] { (alice, 1400L, 1), (guest, 1200L, 2) }, rankings.RankingInfos.Select(r => (r.PlayerId, r.Score, r.Rank)));
            // Index 1 is the guest, whose property set through SetProperties comes back with the
            // ranking.
            Assert.Equal("mage", rankings.RankingInfos[1].Properties["class"]);
            Assert.Equal(2, rankings.TotalPlayerCount);
            // MyRanking runs while alice is logged in, so she is rank 1 of 2.
            Assert.Equal((1, 2), (mine.RankingInfo.Rank, mine.TotalPlayerCount));
            Assert.Equal(new[] { (alice, 1), (guest, 2) }, players.Select(r => (r.PlayerId, r.Rank)));
        }

        [Fact]
        public void Messages_ListedReadAndDeleted()
        {
            using var host = new PlayerHost();
            LoginGuest();
            // Both states are combined so the query lists the message before and after it is read.
            var all = MILATRAMessageState.Unread | MILATRAMessageState.Read;

            // The mailbox gift in the seed data is the only message in inbox, still unread.
            var list = Call<MILATRAMessage.MILATRAListResponse>(cb => MILATRAMessage.List("inbox", all, MILATRAMessage.PageKeyInit, 10, cb)).Content;
            var message = Assert.Single(list.Messages);
            Assert.Equal(("Welcome", MILATRAMessageState.Unread, "gem"), (message.Title, message.State, message.Items.Single().ItemCode));
            Assert.Equal(1, Call<int>(cb => MILATRAMessage.UnreadCount("inbox", cb)).Content);

            Assert.Equal(MILATRAResultCode.Success, Call(cb => MILATRAMessage.ReadMessages(list.Messages, cb)).Code);
            MILATRAMessage.UpdateAction();
            Assert.Equal(0, Call<int>(cb => MILATRAMessage.UnreadCount("inbox", cb)).Content);
            var read = Call<MILATRAMessage.MILATRAListResponse>(cb => MILATRAMessage.List("inbox", all, MILATRAMessage.PageKeyInit, 10, cb)).Content;
            Assert.Equal(MILATRAMessageState.Read, read.Messages.Single().State);

            Assert.Equal(MILATRAResultCode.Success, Call(cb => MILATRAMessage.DeleteMessages(read.Messages, cb)).Code);
            Assert.Empty(Call<MILATRAMessage.MILATRAListResponse>(cb => MILATRAMessage.List("inbox", all, MILATRAMessage.PageKeyInit, 10, cb)).Content.Messages);
        }

        [Fact]
        public void ObnenixTalk_ProfileFriendsRankingsAndGameMessage()
        {
            using var host = new PlayerHost();
            // Bob logs in first only to put a 700 score on stage1, so alice has a scored friend.
            LoginObnenix("bob", "b-pw");
            Call(cb => MILATRALeaderboard.SubmitScore("stage1", null, 700, cb));
            Logout();
            LoginObnenix("alice", "a-pw");

            // The settings dialog is just closed, yet its result's Content is true, as checked
            // below.
            var allowed = WithDialogsOf<MILATRAResult<bool>>(cb => MILATRAObnenixTalk.ShowSetting(r => cb(r)), () => EditorNativeDialogs.Close());
            var profile = Call<MILATRAObnenixTalkProfile>(cb => MILATRAObnenixTalk.TalkProfile(cb)).Content;
            var friends = Call<List<MILATRAPlayer>>(cb => MILATRAObnenixTalk.Friends(cb)).Content;
            // Only bob has scored on stage1, so the single friend entry is his 700 at rank 1.
            var rankings = Call<List<MILATRAFriendRankingInfo>>(cb => MILATRALeaderboard.FriendRankings("stage1", 0, cb)).Content;
            // the first message asks for the talk_message scope: the user agrees on the consent page and it is sent
            var send = WithDialogs(cb => MILATRAObnenixTalk.SendGameMessage((MILATRAObnenixFriendProfile)friends[0].IdpProfile, "tpl-1",
                new Dictionary<string, object> { ["stage"] = "1" }, cb), Submit("agree=y"));

            Assert.True(allowed.Content);
            Assert.Equal("Alice", profile.Nickname);
            Assert.Equal("uuid-1002", ((MILATRAObnenixFriendProfile)Assert.Single(friends).IdpProfile).Uuid);
            Assert.Equal((1, 700L), (Assert.Single(rankings).Rank, rankings[0].Score));
            Assert.Equal(MILATRAResultCode.Success, send.Code);
            // The server stores the sent message, addressed to bob, alice's only friend.
            Assert.Equal("bob", (string)Assert.Single(host.State.TalkMessages)["receiver"]);
        }

        [Fact]
        public void LogSend_WritesTheLog()
        {
            using var host = new PlayerHost();
            LoginGuest();

            // The log type and custom fields travel together; the stored round is compared through
            // ToString so its JSON number form does not matter.
            var result = Call(cb => MILATRALog.Send(MILATRALogType.Round, new Dictionary<string, object> { ["round"] = 3 }, cb));

            Assert.Equal(MILATRAResultCode.Success, result.Code);
            var log = Assert.Single(host.State.Logs);
            // The stored log carries the logged-in player's id alongside the type and fields.
            Assert.Equal(("round", "3", MILATRAPlayer.CurrentPlayer.PlayerId), ((string)log["logType"], log["round"].ToString(), (string)log["playerId"]));
        }

        [Fact]
        public void AfterLogin_HeartbeatsAndTokenRefreshRun_AndALostSessionLogsInAgain()
        {
            using var host = new PlayerHost(data =>
            {
                // A short heartbeat interval and a 240-second token make several refreshes happen
                // within the test's wait.
                data["sdk"]["heartbeatInterval"] = 200;
                data["auth"] = new System.Text.Json.Nodes.JsonObject { ["accessTokenLifetimeSec"] = 240 };
            });
            LoginGuest();
            var token = MILATRAPlayer.AccessToken;
            var player = host.State.Players[MILATRAPlayer.CurrentPlayer.PlayerId];

            // a 4-minute token is within the 5 minutes before expiry: every heartbeat refreshes it
            Assert.True(EditorHost.Until(() => player.Heartbeats >= 2 && MILATRAPlayer.AccessToken != token));

            // socket is a private field read by name; closing the underlying WebSocket directly
            // drops the connection without the SDK asking for it.
            var socket = typeof(WebSocketManager).GetField("socket", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            ((WebSocketSharp.WebSocket)socket.GetValue(WebSocketManager.Instance)).Close();
            // The SDK must reconnect on its own and keep the player logged in; a successful
            // SubmitScore then shows the new session works.
            Assert.True(EditorHost.Until(() => WebSocketManager.Instance.IsConnected));
            Assert.True(MILATRAPlayer.IsLoggedIn);
            Assert.Equal(MILATRAResultCode.Success, Call(cb => MILATRALeaderboard.SubmitScore("stage1", null, 1, cb)).Code);
        }
    }
}
