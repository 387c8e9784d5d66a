using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>The older generation's login, session and player jobs on the desktop, against the stand-in server.</summary>
    public class LoginJobTests : LoginFlows
    {
        [Fact]
        public void Login_AsGuestThroughTheLoginScreen_GivesTheLocalPlayer()
        {
            // Presses the guest button on the login screen, then waits for the result.
            Assert.Equal(200, GuestLogin().code);
            Assert.True(KGSession.isLoggedIn);
            var player = KGLocalPlayer.currentPlayer;
            // Single requires exactly one server session for the player, and its token must be the
            // one the SDK holds.
            Assert.Equal(KGSession.accessToken, Store.Sessions.Values.Single(s => s.PlayerId == player.playerId).Zat);
            Assert.IsType<KGGuestProfile>(player.idpProfile);
            Assert.Equal("test-device", player.idpProfile.idpUserId);
        }

        [Fact]
        public void CustomUILogin_Obnenix_AnswersOnce_WithTheObnenixProfile()
        {
            KGResult badPaste = null;
            KGSessionForCustomUI.Login(KGIdpCode.Obnenix, r => badPaste = r);
            PasteAuthInfo("no auth info");
            Assert.Equal(4001, Wait(() => badPaste).code);                 // a paste that is no auth info answers a client error

            // A list rather than one slot, so a second answer to the same login would show up.
            var answers = new List<KGResult>();
            KGSessionForCustomUI.Login(KGIdpCode.Obnenix, answers.Add);
            PasteObnenixAuthInfo("alice");
            Assert.True(Frames(() => answers.Count > 0));
            // Runs 100 more frames after the first answer to give a duplicate the chance to
            // arrive.
            SdkTestHost.Frames(() => false, 100);
            Assert.Equal(200, Assert.Single(answers).code);
            var profile = Assert.IsType<KGObnenixProfile>(KGLocalPlayer.currentPlayer.idpProfile);
            // 1001 is alice's id in the seeded Obnenix users, given back as a string.
            Assert.Equal("1001", profile.idpUserId);
            Assert.Equal("Alice", profile.nickname);
        }

        [Fact]
        public void Login_Facebook_ThroughTheFacebookDialog_AWrongTokenThenTheRightOne_AndTheTokenRefresh()
        {
            // Each attempt goes through the login screen's Facebook button and the Facebook
            // dialog, typing the token there before pressing Log In.
            KGResult Login(string token)
            {
                KGResult result = null;
                KGSession.Login(r => result = r);
                Press("KGLoginUI", "FacebookButton");
                Assert.True(Frames(() => StandInGUI.Controls.Any(c => c.text == "Log In")), "no Facebook dialog");
                StandInGUI.Type(1, token);
                SdkTestHost.Frames(() => false, 50);
                StandInGUI.Press("Log In");
                return Wait(() => result);
            }
            Assert.NotEqual(200, Login("not-a-token").code);
            var token = SignIn(SdkTestHost.Server.Url + "/kg-facebook/explorer?app_id=test-fb-app", "carol", "carol-pw");
            Assert.Equal(200, Login(token).code);
            var profile = Assert.IsType<KGFacebookProfile>(KGLocalPlayer.currentPlayer.idpProfile);
            Assert.Equal("2001", profile.idpUserId);

            // With the Facebook SDK's token cleared, the refresh must set it again from the
            // profile's token.
            global::Facebook.Unity.AccessToken.CurrentAccessToken = null;
            KGFacebookProfile.RefreshFacebookAccessToken();
            Assert.Equal(profile.idpAccessToken, global::Facebook.Unity.AccessToken.CurrentAccessToken?.TokenString);

            KGResult logout = null;                                     // each logout leaves the Facebook SDK without a token
            KGSessionForCustomUI.Logout(r => logout = r);
            Press("KGLogoutUI", "LogoutButton");
            Assert.Equal(200, Wait(() => logout).code);
            Assert.False(KGSession.isLoggedIn);
            Assert.Null(global::Facebook.Unity.AccessToken.CurrentAccessToken);
            // A second login with the same token works after the logout, and the plain Logout
            // clears the token as well.
            Assert.Equal(200, Login(token).code);
            Logout();
            Assert.Null(global::Facebook.Unity.AccessToken.CurrentAccessToken);
        }

        [Fact]
        public void CustomUI_ObnenixLoginAndConnect_AreNotSupportedOnTheDesktop()
        {
            KGResult login = null, connect = null;
            // No frames run before the asserts, so both callbacks must have answered at once.
            KGSessionForCustomUI.LoginObnenix(KGObnenixAuthType.Talk, r => login = r);
            KGSessionForCustomUI.ConnectObnenix(KGObnenixAuthType.Talk, r => connect = r);
            Assert.Equal(KGResultCode.NotSupported, login.code);
            Assert.Equal(KGResultCode.NotSupported, connect.code);
        }

        [Fact]
        public void Connect_LinksObnenixToTheGuest_ThroughTheConnectScreen()
        {
            Assert.Equal(200, GuestLogin().code);
            var playerId = KGLocalPlayer.currentPlayer.playerId;
            var answers = new List<KGResult>();
            KGSession.Connect(answers.Add);
            // Picks Obnenix on the connect screen, then signs in as dana and pastes the auth info.
            Press("KGConnectUI", "ObnenixButton");
            PasteObnenixAuthInfo("dana");
            Assert.True(Frames(() => answers.Count > 0));
            Assert.Equal(200, Assert.Single(answers).code);
            // Connecting keeps the guest's player id, and only the profile turns into dana's
            // Obnenix one.
            Assert.Equal(playerId, KGLocalPlayer.currentPlayer.playerId);
            Assert.Equal("Dana", Assert.IsType<KGObnenixProfile>(KGLocalPlayer.currentPlayer.idpProfile).nickname);
            // The server records the link under that idp code with dana's id 1004.
            Assert.Contains(("kakaocapri", "1004"), Store.Players[playerId].Idps);
        }

        [Fact]
        public void CustomProperties_AreSavedOnTheServer_AndReadBack()
        {
            Assert.Equal(200, GuestLogin().code);
            var player = KGLocalPlayer.currentPlayer;
            KGResult one = null, many = null;
            // One property is saved alone, then two in a single call, each waiting for its own
            // 200.
            player.SaveCustomProperty("nickname", "Hero", r => one = r);
            Assert.Equal(200, Wait(() => one).code);
            player.SaveCustomProperties(new Dictionary<string, string> { { "level", "7" }, { "class", "mage" } }, r => many = r);
            Assert.Equal(200, Wait(() => many).code);

            // The local player returns the saved values, and the server's store holds them too.
            Assert.Equal("Hero", KGLocalPlayer.currentPlayer.GetCustomProperty("nickname"));
            Assert.Equal("mage", KGLocalPlayer.currentPlayer.GetCustomProperty("class"));
            Assert.Equal("7", Store.Players[player.playerId].CustomProperty["level"]);
        }

        [Fact]
        public void LoadPlayers_ByPlayerId_GivesTheOtherPlayer()
        {
            // PlayerOf logs bob in and back out, so bob's player exists on the server before the
            // guest looks it up.
            var bob = PlayerOf("bob");
            Assert.Equal(200, GuestLogin().code);
            Dictionary<string, KGPlayer> players = null;
            // A non-200 answer leaves players null, so Wait fails with no answer instead of
            // passing on an error.
            KGPlayer.LoadPlayers(new List<string> { bob, "no-such-player" }, (r, p) => players = r.code == 200 ? p : null);
            // The unknown id is left out, and only bob's entry comes back.
            Assert.Equal(bob, Assert.Single(Wait(() => players)).Value.playerId);
        }

        [Fact]
        public void Friends_OfAnObnenixPlayer_ThoseWhoPlayAndThoseToInvite()
        {
            // Of alice's friends bob, erin and fay, only bob has a player, made here by PlayerOf.
            var bob = PlayerOf("bob");
            Assert.Equal(200, ObnenixLogin("alice").code);
            List<KGPlayer> friends = null;
            KGPlayer.LoadFriendPlayers((r, p) => friends = r.code == 200 ? p : null);
            // Only friends who have a player are listed.
            var friend = Assert.Single(Wait(() => friends));
            Assert.Equal(bob, friend.playerId);
            Assert.Equal("Bob", ((KGObnenixProfile)friend.idpProfile).nickname);

            List<KGObnenixProfile> invitable = null, recommended = null;
            KGObnenixProfile.LoadInvitableFriendProfiles(0, 0, 10, (r, n, p) => invitable = r.code == 200 ? p : null);
            KGObnenixProfile.LoadRecommendedInvitableFriendProfiles(1, 0, 10, (r, n, p) => recommended = r.code == 200 ? p : null);
            // The friends without a player, Erin and Fay, are the invitable ones; dana is not a
            // friend of alice.
            Assert.Equal(new[] { "Erin/False", "Fay/False" }, Wait(() => invitable).Select(p => p.nickname + "/" + p.isRecommended));
            // The recommended call flags Erin alone and keeps the same order.
            Assert.Equal(new[] { "Erin/True", "Fay/False" }, Wait(() => recommended).Select(p => p.nickname + "/" + p.isRecommended));
        }

        [Fact]
        public void Logout_ThroughTheLogoutScreen_EndsTheSessionOnTheServer()
        {
            Assert.Equal(200, GuestLogin().code);
            // The token is kept to look up the server's session after the logout.
            var zat = KGSession.accessToken;
            Logout();
            Assert.False(KGSession.isLoggedIn);
            Assert.Null(KGLocalPlayer.currentPlayer);
            Assert.False(Store.Sessions.ContainsKey(zat));
        }

        [Fact]
        public void Unregister_ThroughTheUnregisterScreen_AndCancelUnregister()
        {
            Assert.Equal(200, GuestLogin().code);
            var playerId = KGLocalPlayer.currentPlayer.playerId;
            KGResult result = null;
            KGSession.Unregister(r => result = r);
            Press("KGUnregisterUI", "UnregisterButton");
            Assert.Equal(200, Wait(() => result).code);
            Assert.False(KGSession.isLoggedIn);

            Assert.Equal(463, GuestLogin().code);                      // the player waits for removal
            // The refused login names the waiting player in playerErrorDic, the id
            // CancelUnregister then takes.
            Assert.Equal(playerId, (string)Impl.KGSession.playerErrorDic["playerId"]);

            Impl.NZResult cancelled = null;
            Impl.KGSession.CancelUnregister(playerId, r => cancelled = r);
            Assert.Equal(200, Wait(() => cancelled).code);
            // After the cancel, the guest login reaches the same player again.
            Assert.Equal(200, GuestLogin().code);
            Assert.Equal(playerId, KGLocalPlayer.currentPlayer.playerId);

            Impl.NZResult requested = null;                               // the request without a screen unregisters too
            Impl.KGSession.RequestUnregister(r => requested = r);
            try
            {
                Assert.Equal(200, Wait(() => requested).code);
                Assert.NotEqual(0, Store.Players[playerId].RemoveRequestedAt);
            }
            finally
            {
                // Clears the removal request so that later guest logins reach this player with
                // 200, not 463.
                Store.Players[playerId].RemoveRequestedAt = 0;
            }
        }

        [Fact]
        public void CustomUI_LogoutAndUnregister_ShowTheirScreens_AndAnswer()
        {
            Assert.Equal(200, GuestLogin().code);
            KGResult logout = null;
            KGSessionForCustomUI.Logout(r => logout = r);
            // Cancel on the logout screen still answers, with 9001, and leaves the login in place.
            Press("KGLogoutUI", "CancelButton");
            Assert.Equal(9001, Wait(() => logout).code);                   // a cancelled screen still answers
            logout = null;
            KGSessionForCustomUI.Logout(r => logout = r);
            Press("KGLogoutUI", "LogoutButton");
            Assert.Equal(200, Wait(() => logout).code);
            logout = null;
            KGSessionForCustomUI.Logout(r => logout = r);
            Assert.Equal(3002, Wait(() => logout).code);                   // no account: not authorized

            Assert.Equal(200, ObnenixLogin("bob").code);                  // its Obnenix logout follows the unregister
            // The store's player is taken while still logged in, since the unregister ends the
            // login.
            var player = Store.Players[KGLocalPlayer.currentPlayer.playerId];
            KGResult unregister = null;
            KGSessionForCustomUI.Unregister(r => unregister = r);
            Press("KGUnregisterUI", "CancelButton");
            Assert.Equal(9001, Wait(() => unregister).code);
            unregister = null;
            KGSessionForCustomUI.Unregister(r => unregister = r);
            Press("KGUnregisterUI", "UnregisterButton");
            try
            {
                Assert.Equal(200, Wait(() => unregister).code);
                Assert.False(KGSession.isLoggedIn);
                Assert.NotEqual(0, player.RemoveRequestedAt);
            }
            finally
            {
                // Clears the removal request so bob's player can log in again in other tests, such
                // as those calling PlayerOf for bob.
                player.RemoveRequestedAt = 0;
            }
        }
    }
}
