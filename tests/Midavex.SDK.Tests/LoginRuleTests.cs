using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Midavex.Impl;
using Midavex.Impl.Internal;
using PlatformServer;
using UnityEngine;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>The rules the login jobs rest on: stored account restore, zat expiry, failure codes, timers after login.</summary>
    public class LoginRuleTests : LoginFlows
    {
        /// <summary>
        /// PlayerPrefs keys for the stored account and its auth data, carrying the Real server type
        /// and the app id 900001 from SdkTestHost's settings.
        /// </summary>
        const string AccountKey = "MIDAVEX_UNITY_ACCOUNT_Real_900001";
        const string AuthDataKey = "MIDAVEX_UNITY_AUTHDATA_Real_900001";
        /// <summary>
        /// The editor configuration in place when the test was built, put back by Dispose so that
        /// StoreAccounts' change does not reach the next test.
        /// </summary>
        readonly NZEditorSDKConfiguration customDeviceKey;
        /// <summary>
        /// Undo actions recorded by Set, replayed by Dispose after the base cleanup in the order
        /// they were added.
        /// </summary>
        readonly List<Action> restore = new List<Action>();

        public LoginRuleTests()
        {
            customDeviceKey = NZEditorSDKConfiguration.instance;
        }

        public override void Dispose()
        {
            base.Dispose();
            foreach (var undo in restore) undo();
            NZEditorSDKConfiguration.instance = customDeviceKey;
        }

        // The test host uses a custom device key, which turns auto-login off; these tests store the account as a game does.
        void StoreAccounts() =>
            NZEditorSDKConfiguration.instance = new NZEditorSDKConfiguration(new Dictionary<string, object> { { "useCustomDeviceKey", false } });

        /// <summary>
        /// Changes one key of the server's JSON for this test only. The undo writes back a deep
        /// copy of the old value, which is null when the key was missing, so a key that did not
        /// exist comes back set to null rather than removed.
        /// </summary>
        void Set(JsonObject where, string key, JsonNode value)
        {
            var before = where[key]?.DeepClone();
            where[key] = value;
            restore.Add(() => where[key] = before);
        }

        /// <summary>
        /// App 900001's appOption node in the server data; the timer test sets its intervals here.
        /// </summary>
        static JsonObject AppOption => (JsonObject)SdkTestHost.Server.Data.Root["apps"]["900001"]["appOption"];

        /// <summary>
        /// The server-side session named by the client's current token; the indexer lookup only
        /// works while the server still knows that token.
        /// </summary>
        KGPlayers.Session Session => Store.Sessions[KGSession.accessToken];

        [Fact]
        public void NextStart_RestoresTheStoredAccount_WithItsZat()
        {
            StoreAccounts();
            Assert.Equal(200, GuestLogin().code);
            var playerId = KGLocalPlayer.currentPlayer.playerId;
            // The guest login wrote the account here because StoreAccounts turned the custom
            // device key off.
            Assert.Contains("\"guest\"", PlayerPrefs.GetString(AccountKey));

            // Restart must reuse the stored zat: the same player comes back, and the server's
            // session for the token belongs to that player.
            Assert.Equal(200, Restart(out var authorized).code);
            Assert.True(authorized);
            Assert.Equal(playerId, KGLocalPlayer.currentPlayer.playerId);
            Assert.Equal(playerId, Session.PlayerId);
        }

        [Fact]
        public void ExpiredStoredZat_LogsInWithTheDeviceInstead()
        {
            StoreAccounts();
            Assert.Equal(200, GuestLogin().code);
            var playerId = KGLocalPlayer.currentPlayer.playerId;
            Store.End(Session);                                          // a zat login would now answer 401
            // Puts 1 in expiryTime and moves the old value under an unused key, so the JSON stays
            // valid; the client then sees the zat as long expired.
            PlayerPrefs.SetString(AuthDataKey, PlayerPrefs.GetString(AuthDataKey).Replace("\"expiryTime\":", "\"expiryTime\":1,\"was\":"));

            // Success with the same player means a device login was made, because the ended
            // session would have refused the zat.
            Assert.Equal(200, Restart(out var authorized).code);
            Assert.True(authorized);
            Assert.Equal(playerId, KGLocalPlayer.currentPlayer.playerId);
        }

        [Fact]
        public void RejectedZat_401Or406_WipesTheStoredAccount()
        {
            StoreAccounts();
            // The two cases run in turn within one test. Each expires or ends the session after a
            // fresh guest login. The restart must then report that case's code, not authorize, and
            // leave both PlayerPrefs keys empty.
            foreach (var (reject, code) in new (Action<KGPlayers.Session>, int)[]
            {
                (s => s.Expiry = 1, 406),                                // expired on the server before the client's clock says so
                (s => Store.End(s), 401),                                // unknown to the server
            })
            {
                Assert.Equal(200, GuestLogin().code);
                reject(Session);
                Assert.Equal(code, Restart(out var authorized).code);
                Assert.False(authorized);
                Assert.Equal("", PlayerPrefs.GetString(AccountKey));
                Assert.Equal("", PlayerPrefs.GetString(AuthDataKey));
            }
        }

        [Fact]
        public void ZatRefresh_406_LogsInAgain_AndUsesTheNewZat()
        {
            Assert.Equal(200, GuestLogin().code);
            var zat = KGSession.accessToken;
            Session.Expiry = 1;                                          // expired on the server
            NZCore.instance.authData.expiryTime = 1;                     // and by the client's clock, so the login goes by device
            // The callback is ignored; the refresh is judged only by the token changing while
            // frames run.
            NZCore.instance.RefreshZAT(r => { });
            Assert.True(Frames(() => KGSession.accessToken != zat), "the zat of the new login was not kept");
            Assert.True(Store.Sessions.ContainsKey(KGSession.accessToken));
        }

        [Fact]
        public void PunishedOrUnregisteredPlayer_461And463_KeepTheStoredAccount_AndTellWhy()
        {
            StoreAccounts();
            Assert.Equal(200, GuestLogin().code);
            var player = Store.Players[KGLocalPlayer.currentPlayer.playerId];
            var stored = PlayerPrefs.GetString(AccountKey);
            // The finally clears both marks even when an assertion fails, so the player is not
            // left blocked.
            try
            {
                player.Punishment = new JsonObject { ["reason"] = "cheating" };
                // With a punishment set, the restart answers 461, no login remains, the reason
                // reaches playerErrorDic, and the stored account is left as it was.
                Assert.Equal(461, Restart(out var authorized).code);
                Assert.False(authorized || KGSession.isLoggedIn);
                Assert.Equal("cheating", ((Dictionary<string, object>)Impl.KGSession.playerErrorDic["punishment"])["reason"]);
                Assert.Equal(stored, PlayerPrefs.GetString(AccountKey));

                player.Punishment = null;
                // With the punishment removed, a nonzero RemoveRequestedAt makes the restart
                // answer 463 and report the player id instead.
                player.RemoveRequestedAt = 1;
                Assert.Equal(463, Restart(out _).code);
                Assert.Equal(player.PlayerId, (string)Impl.KGSession.playerErrorDic["playerId"]);
                Assert.Equal(stored, PlayerPrefs.GetString(AccountKey));
            }
            finally
            {
                player.Punishment = null;
                player.RemoveRequestedAt = 0;
            }
            // Once both marks are cleared, the same stored account logs in again, which shows it
            // survived both failures.
            Assert.Equal(200, Restart(out var again).code);
            Assert.True(again);
        }

        [Fact]
        public void Heartbeats_RunWithFrames_AndRefreshAZatThatExpiresWithin20Minutes()
        {
            Set((JsonObject)SdkTestHost.Server.Data.Root["sdk"], "heartbeatInterval", 300);   // a zat refresh ends before the next beat
            Assert.Equal(200, GuestLogin().code);
            var player = Store.Players[KGLocalPlayer.currentPlayer.playerId];
            var beats = player.Heartbeats;
            // Runs frames for a fixed 1000 ms, since the condition never holds; the 2 to 5 range
            // counts only the beats sent in that time and leaves slack for timing.
            SdkTestHost.Frames(() => false, 1000);
            Assert.InRange(player.Heartbeats - beats, 2, 5);
            Assert.True(Store.IsOnline(player));

            var zat = KGSession.accessToken;
            // A 600 s lifetime is 10 minutes, below the 20-minute threshold in the test's name, so
            // the next heartbeat should refresh it.
            Set(SdkTestHost.Server.Data.Root, "kgAuth", new JsonObject { ["zatLifetimeSec"] = 600 });
            Impl.NZResult refreshed = null;
            NZCore.instance.RefreshZAT(r => refreshed = r);             // the new zat lives 10 minutes
            // Waits for the answer so the short-lived zat is in place before the server setting is
            // cleared; Set's undo still restores it at Dispose.
            Wait(() => refreshed);
            SdkTestHost.Server.Data.Root["kgAuth"] = null;              // the heartbeat's refresh gets a zat of the usual lifetime
            // The token to watch is read after the short refresh, so only a refresh started by the
            // heartbeat can change it.
            var shortZat = KGSession.accessToken;
            Assert.True(Frames(() => KGSession.accessToken != shortZat), "the heartbeat did not refresh the zat");
        }

        [Fact]
        public void ZatAndInfodeskRefreshTimers_RunWithFrames()
        {
            Set(AppOption, "zatRefreshIntervalMin", "0.02");           // every 1.2 s: one zat refresh in flight at a time
            // 0.01 minutes is 0.6 s, so an infodesk refresh falls within the frames run below.
            Set(AppOption, "refreshInfodeskIntervalMin", "0.01");
            Assert.Equal(200, GuestLogin().code);
            var zat = KGSession.accessToken;
            // Nothing here asks for a refresh, so the change can only come from the timer.
            Assert.True(SdkTestHost.Frames(() => KGSession.accessToken != zat), "no zat refresh");
            Assert.True(Store.Sessions.ContainsKey(KGSession.accessToken));
            // The old token must be gone from the server: the refresh replaced the session rather
            // than adding one.
            Assert.False(Store.Sessions.ContainsKey(zat));

            // the refreshed infodesk's notices are shown again
            Assert.True(SdkTestHost.Frames(() => StandInGUI.Controls.Any(c => c.kind == "button" && c.text == "OK")), "no infodesk refresh");
            // Closes the reshown notices, and the frames let the UI act on the press, so they are
            // not left open for the next test.
            StandInGUI.Press("OK");
            SdkTestHost.Frames(() => false, 50);
        }
    }
}
