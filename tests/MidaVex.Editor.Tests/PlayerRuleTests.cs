/*
 * Checks the refusals and recovery paths behind the player jobs. Each test uses a PlayerHost whose
 * seed data or IdP setup is changed through the constructor. The cases are calls without a login,
 * features missing from the app's supportedFeatures, a blocked talk receiver, cancelled and
 * repeated logins, terms agreement, a wrong app secret and expiring tokens. Results are read from
 * result codes and from host.State, and restart cases use NewEditorSession followed by host.Start.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MidaVex.API;
using UnityEditor;
using Xunit;
using static MidaVex.Editor.Tests.PlayerHost;

namespace MidaVex.Editor.Tests
{
    // The rules and failures the player jobs rest on.
    public class PlayerRuleTests
    {
        [Fact]
        public void WithoutALogin_PlayerFeaturesAreNotAuthorized()
        {
            using var host = new PlayerHost();

            // With no player, the feature calls, Logout and Unregister all answer NotAuthorized,
            // and nothing logs a player in.
            Assert.Equal(MILATRAResultCode.NotAuthorized, Call(cb => MILATRALeaderboard.SubmitScore("stage1", null, 1, cb)).Code);
            Assert.Equal(MILATRAResultCode.NotAuthorized, Call<int>(cb => MILATRAMessage.UnreadCount("inbox", cb)).Code);
            Assert.Equal(MILATRAResultCode.NotAuthorized, Call<MILATRAObnenixTalkProfile>(cb => MILATRAObnenixTalk.TalkProfile(cb)).Code);
            Assert.Equal(MILATRAResultCode.NotAuthorized, Logout().Code);
            Assert.Equal(MILATRAResultCode.NotAuthorized, Call(cb => MILATRAPlayer.Unregister(false, cb)).Code);
            Assert.False(MILATRAPlayer.IsLoggedIn);
            Assert.Null(MILATRAPlayer.CurrentPlayer);
        }

        [Fact]
        public void FeaturesNotInTheInfodesk_AndTalkForAGuest_AreNotSupported()
        {
            // Emptying supportedFeatures removes leaderboard and delivery, so those calls answer
            // NotSupported even for a logged-in guest.
            using var host = new PlayerHost(data => data["apps"]["900001"]["supportedFeatures"] = new JsonArray());
            LoginGuest();

            Assert.Equal(MILATRAResultCode.NotSupported, Call(cb => MILATRALeaderboard.SubmitScore("stage1", null, 1, cb)).Code);
            Assert.Equal(MILATRAResultCode.NotSupported, Call<MILATRAMessage.MILATRAListResponse>(cb =>
                MILATRAMessage.List("inbox", MILATRAMessageState.Unread, MILATRAMessage.PageKeyInit, 10, cb)).Code);
            // Talk answers NotSupported here because the player is a guest, not an Obnenix user.
            Assert.Equal(MILATRAResultCode.NotSupported, Call<List<MILATRAPlayer>>(cb => MILATRAObnenixTalk.Friends(cb)).Code);
        }

        [Fact]
        public void ObnenixTalk_AGameMessageToAFriendWhoBlocksThem_FailsAfterTheOneConsent()
        {
            using var host = new PlayerHost();
            LoginObnenix("bob", "b-pw");
            // Bob sets msg_blocked in his talk settings so game messages to him are refused.
            WithDialogsOf<MILATRAResult<bool>>(cb => MILATRAObnenixTalk.ShowSetting(r => cb(r)), Submit("msg_blocked=true"));
            Logout();
            LoginObnenix("alice", "a-pw");
            var friends = Call<List<MILATRAPlayer>>(cb => MILATRAObnenixTalk.Friends(cb)).Content;

            // The consent page is still shown and agreed before the server refuses the send.
            var send = WithDialogs(cb => MILATRAObnenixTalk.SendGameMessage((MILATRAObnenixFriendProfile)friends[0].IdpProfile, "tpl-1", null, cb),
                Submit("agree=y"));

            Assert.Equal(MILATRAResultCode.BadRequest, send.Code);            // the receiver blocks game messages
            // A refused send stores no message.
            Assert.Empty(host.State.TalkMessages);
        }

        [Fact]
        public void Login_FailsForAnIdpNotSetUp_AClosedDialog_AndTwice()
        {
            using var host = new PlayerHost(facebook: false);

            // With facebook: false, Facebook login answers NotInitialized without a dialog.
            Assert.Equal(MILATRAResultCode.NotInitialized, Call(cb => MILATRAPlayer.Login(MILATRAIdpCode.Facebook, cb)).Code);
            // Closing the IdP list cancels the login.
            Assert.Equal(MILATRAResultCode.UserCanceled, WithDialogs(cb => MILATRAPlayer.Login(cb), () => EditorNativeDialogs.Close()).Code);
            // a wrong password keeps the sign-in page; the user gives up
            Assert.Equal(MILATRAResultCode.UserCanceled, WithDialogs(cb => MILATRAPlayer.Login(MILATRAIdpCode.Obnenix, cb),
                SignIn("alice", "wrong"), () => Assert.Contains("wrong id or password", EditorNativeDialogs.Current.Title),
                () => EditorNativeDialogs.Close()).Code);
            // None of the failed attempts leaves a player logged in.
            Assert.False(MILATRAPlayer.IsLoggedIn);

            LoginGuest();
            // A second guest login while one is logged in answers InProgress.
            Assert.Equal(MILATRAResultCode.InProgress, LoginGuest().Code);
        }

        [Fact]
        public void Terms_AreAgreedInTheWebView_ClosingItCancelsAndLeavesPlay()
        {
            // agreementUrl is present but empty here because the server's URL is known only after
            // the host is built; it is filled through Server.Data below, and the SDK is restarted
            // to read it.
            using var host = new PlayerHost(data => data["publisher"] = new JsonObject
            {
                ["agreementUrl"] = "", ["terms"] = new JsonArray("service", "privacy"), ["uselessTerms"] = new JsonArray("nightPush"),
            });
            host.Server.Data.Root["publisher"]["agreementUrl"] = host.Server.Url + "/agreement";
            NewEditorSession();
            host.Start();
            try
            {
                var closed = WithDialogs(cb => MILATRAPlayer.Login(MILATRAIdpCode.Guest, cb), () =>
                {
                    // nightPush, the one entry in uselessTerms, already shows as agreed before the
                    // user submits anything.
                    Assert.Contains("agreed: nightPush", EditorNativeDialogs.Current.Title);
                    EditorNativeDialogs.Close();
                });
                Assert.Equal(MILATRAResultCode.UserCanceled, closed.Code);
                // Cancelling the terms also leaves play mode; the finally restores isPlaying so
                // the rest of this test and later tests run in play mode.
                Assert.True(EditorHost.Until(() => !EditorApplication.isPlaying));
            }
            finally
            {
                EditorApplication.isPlaying = true;
            }

            // Agreeing to both required terms completes the guest login.
            var agreed = WithDialogs(cb => MILATRAPlayer.Login(MILATRAIdpCode.Guest, cb), Submit("service=y", "privacy=y"));

            Assert.Equal(MILATRAResultCode.Success, agreed.Code);
            var player = host.State.Players[MILATRAPlayer.CurrentPlayer.PlayerId];
            // The server keeps all three terms as y, the two submitted plus nightPush; the keys
            // are sorted so order does not matter.
            Assert.Equal(new[] { "nightPush", "privacy", "service" }, player.Agreement.Where(a => a.Value == "y").Select(a => a.Key).OrderBy(k => k));
        }

        [Fact]
        public void ServerErrors_WrongAppSecret_FailsTheLogin_AndForgetsTheAccount()
        {
            using var host = new PlayerHost(data => data["apps"]["900001"]["appSecret"] = "other");

            // The server's 401 is passed through as the result code.
            Assert.Equal(401, LoginObnenix("alice", "a-pw").Code);

            Assert.False(MILATRAPlayer.IsLoggedIn);
            // No player record is created on the server.
            Assert.Empty(host.State.Players);
            NewEditorSession();
            host.Start();
            Assert.False(MILATRAPlayer.IsLoggedIn);           // nothing saved to log in with
        }

        [Fact]
        public void TokenExpiry_RevokedTokenAtStart_AndExpiredRefreshToken_LogInThroughTheIdp()
        {
            using var host = new PlayerHost(data =>
            {
                data["sdk"]["heartbeatInterval"] = 200;
                // A one-second refresh-token lifetime makes the refresh fail soon after login.
                data["auth"] = new JsonObject { ["accessTokenLifetimeSec"] = 240, ["refreshTokenLifetimeSec"] = 1 };
            });
            LoginGuest();
            var playerId = MILATRAPlayer.CurrentPlayer.PlayerId;

            // the refresh token is gone after a second: the refresh answers 406 and the SDK logs in again with the guest account
            string first;
            // Tokens is read under State.Lock because the server changes it while the SDK
            // refreshes.
            lock (host.State.Lock)
                first = host.State.Tokens.Single().RefreshToken;
            // Waits until the SDK's access token belongs to a token pair whose refresh token
            // differs from the first one, meaning a new login took place.
            Assert.True(EditorHost.Until(() =>
            {
                var accessToken = MILATRAPlayer.AccessToken;
                lock (host.State.Lock)
                    return host.State.Tokens.Any(t => t.RefreshToken != first && t.AccessToken == accessToken);
            }));
            // The guest re-login keeps the same player.
            Assert.Equal(playerId, MILATRAPlayer.CurrentPlayer.PlayerId);

            // a token the server no longer knows (4020) at the next start: login through the IdP instead
            NewEditorSession();
            lock (host.State.Lock)
                host.State.Tokens.Clear();
            host.Start();
            Assert.True(MILATRAPlayer.IsLoggedIn);
            Assert.Equal(playerId, MILATRAPlayer.CurrentPlayer.PlayerId);
            // The new access token is one the server has just issued.
            Assert.Contains(host.State.Tokens, t => t.AccessToken == MILATRAPlayer.AccessToken);
        }
    }
}
