/*
 * Plays the older SDK's game features end to end on the desktop against the test server, with
 * fresh players made by KGGameWorld.NewPlayer. KGGameWorld.Answer turns a callback into a return
 * value, and Result wraps the common callback that takes a single KGResult. Dispose logs out after
 * each test, so the next one starts with no player. The tests cover leaderboards and seasons,
 * friend rankings, the mailbox, coupons, starting promotions, push options and online pushes, and
 * logs. They also cover the calls the desktop doesn't support.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>The older SDK's game jobs on the desktop, logged in, against the stand-in server.</summary>
    public class KGGameJobTests : IDisposable
    {
        public KGGameJobTests() { SdkTestHost.Init(); }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so every test ends
        /// with a logout.
        /// </summary>
        public void Dispose() => KGGameWorld.LogOut();

        /// <summary>
        /// Adapts a call that takes a KGResultCallback to Answer. The callback's result is passed
        /// to done, and Answer returns that result.
        /// </summary>
        static KGResult Result(Action<KGResultCallback> call) => KGGameWorld.Answer<KGResult>(done => call(r => done(r)));

        [Fact]
        public void Leaderboard_RanksTheScoresOfTwoPlayers_WithTheirProperties()
        {
            // NewPlayer returns the new player's id, and the calls that follow act for that player
            // until the next NewPlayer.
            var first = KGGameWorld.NewPlayer();
            Assert.Equal(200, Result(cb => KGLeaderboard.ReportScore("kg-job", 1200, cb)).code);
            Assert.Equal(200, Result(cb => KGLeaderboard.SaveRankingProperty("nick", "Ann", cb)).code);
            var second = KGGameWorld.NewPlayer();
            // The second player reports 900 and then accumulates 400, giving 900 + 400 = 1300,
            // which is above the first player's 1200.
            Assert.Equal(200, Result(cb => KGLeaderboard.ReportScore("kg-job", 900, cb)).code);
            Assert.Equal(200, Result(cb => KGLeaderboard.AccumulateScore("kg-job", 400, cb)).code);
            Assert.Equal(200, Result(cb => KGLeaderboard.SaveRankingProperties(new Dictionary<string, object> { { "nick", "Bo" }, { "level", 3 } }, cb)).code);

            // Asked as the second player, the answer is rank 1 with 1300, and the third value
            // counts 2 players on the board.
            var mine = KGGameWorld.Answer<Tuple<KGResult, KGRankingInfo, int>>(done => KGLeaderboard.LoadMyRanking("kg-job", (r, info, total) => done(Tuple.Create(r, info, total))));
            Assert.Equal((second, 1, 1300L, 2), (mine.Item2.playerId, mine.Item2.rank, mine.Item2.score, mine.Item3));
            Assert.True(mine.Item2.isLocalPlayer);
            var all = KGGameWorld.Answer<Tuple<KGResult, List<KGRankingInfo>, int>>(done => KGLeaderboard.LoadRankings("kg-job", 1, 10, (r, list, total) => done(Tuple.Create(r, list, total))));
            // Rankings come ordered by rank, so the second player is at index 0 and the first at
            // index 1. Each entry carries the properties its player saved.
            Assert.Equal(new[] { (second, 1, 1300L), (first, 2, 1200L) }, all.Item2.Select(i => (i.playerId, i.rank, i.score)));
            Assert.Equal("Ann", all.Item2[1].rankingProperties["nick"]);
            Assert.Equal("Bo", all.Item2[0].rankingProperties["nick"]);
        }

        [Fact]
        public void Leaderboard_LastSeason_HoldsTheScoresOfTheSeasonBefore()
        {
            // Writes a board straight into the server's app data. It starts 2000 ms before turn
            // and lasts 2 s, so the season in progress ends at turn, about 400 ms from now.
            var board = (System.Text.Json.Nodes.JsonObject)SdkTestHost.Server.Data.App(KGGameWorld.AppId)["leaderboards"];
            var turn = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 400;
            board["kg-season"] = new System.Text.Json.Nodes.JsonObject { ["seasonStartTime"] = turn - 2000, ["seasonLengthSec"] = 2 };
            var player = KGGameWorld.NewPlayer();
            Assert.Equal(200, Result(cb => KGLeaderboard.ReportScore("kg-season", 70, cb)).code);
            // Sleeps until 50 ms past turn, so the score of 70 now belongs to the season before
            // the current one.
            System.Threading.Thread.Sleep((int)Math.Max(0, turn - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) + 50);

            var now = KGGameWorld.Answer<Tuple<KGResult, KGRankingInfo, int>>(done => KGLeaderboard.LoadMyRanking("kg-season", (r, info, total) => done(Tuple.Create(r, info, total))));
            Assert.Equal(404, now.Item1.code);                  // no score yet in the new season
            Assert.Null(now.Item2);
            // The last-season calls see the single score: this player at rank 1 with 70, and a
            // total of 1.
            var last = KGGameWorld.Answer<Tuple<KGResult, KGRankingInfo, int>>(done => KGLeaderboard.LoadLastSeasonMyRanking("kg-season", (r, info, total) => done(Tuple.Create(r, info, total))));
            Assert.Equal((player, 1, 70L, 1), (last.Item2.playerId, last.Item2.rank, last.Item2.score, last.Item3));
            var lastList = KGGameWorld.Answer<List<KGRankingInfo>>(done => KGLeaderboard.LoadLastSeasonRankings("kg-season", 1, 5, (r, list, total) => done(list)));
            Assert.Equal(new[] { player }, lastList.Select(i => i.playerId));
            // Nothing was reported after turn, so the current season's list is empty.
            var nowList = KGGameWorld.Answer<List<KGRankingInfo>>(done => KGLeaderboard.LoadRankings("kg-season", 1, 5, (r, list, total) => done(list)));
            Assert.Empty(nowList);
        }

        [Fact]
        public void FriendLeaderboard_RanksTheAskedPlayers_WithTheirPlayers()
        {
            var first = KGGameWorld.NewPlayer();
            Assert.Equal(200, Result(cb => KGLeaderboard.ReportScore("kg-friends", 50, cb)).code);
            var second = KGGameWorld.NewPlayer();
            Assert.Equal(200, Result(cb => KGLeaderboard.ReportScore("kg-friends", 60, cb)).code);

            // LoadPlayersRankings ranks only the listed players. 60 ranks above 50, and each
            // entry's player object has the same id as the entry.
            var ranked = KGGameWorld.Answer<Tuple<KGResult, List<KGFriendRankingInfo>>>(done =>
                KGFriendLeaderboard.LoadPlayersRankings(new List<string> { first, second }, "kg-friends", (r, list) => done(Tuple.Create(r, list))));
            Assert.Equal(200, ranked.Item1.code);
            Assert.Equal(new[] { (second, 1, second), (first, 2, first) }, ranked.Item2.Select(i => (i.playerId, i.rank, i.player.playerId)));
            var last = KGGameWorld.Answer<List<KGFriendRankingInfo>>(done =>
                KGFriendLeaderboard.LoadLastSeasonPlayersRankings(new List<string> { first, second }, "kg-friends", (r, list) => done(list)));
            Assert.Empty(last);                                 // a board of one endless season

            // a guest has no friends' IdP: answered at once, with an empty list
            var friends = KGGameWorld.Answer<Tuple<KGResult, List<KGFriendRankingInfo>>>(done => KGFriendLeaderboard.LoadFriendRankings("kg-friends", (r, list) => done(Tuple.Create(r, list))));
            Assert.Equal(KGResultCode.NotSupported, friends.Item1.code);
            Assert.Empty(friends.Item2);
            // the subkey forms go to the bridge, which the desktop doesn't serve
            Assert.Equal(KGResultCode.NotSupported, Result(cb => KGLeaderboard.ReportScore("kg-friends", "hard", 10, cb)).code);
        }

        [Fact]
        public void Messages_ListTheGiftWithItsItems_MarkItRead_AndDeleteIt()
        {
            KGGameWorld.NewPlayer();
            // A new player's inbox must hold exactly one unread message, titled Welcome, with 100
            // gem.
            var unread = KGGameWorld.Answer<List<KGMessage>>(done => KGMessage.LoadMessages("inbox", KGMessageState.Unread, KGMessage.PageKeyInit, 10, (r, list, key, max, total) => done(list)));
            var gift = Assert.Single(unread);
            Assert.Equal(("Welcome", KGMessageState.Unread), (gift.title, gift.state));
            Assert.Equal(new[] { ("gem", 100L) }, gift.items.Select(i => (i.itemCode, i.quantity)));
            Assert.Equal(1, KGGameWorld.Answer<Tuple<int>>(done => KGMessage.LoadUnreadMessageCount("inbox", (r, n) => done(Tuple.Create(n)))).Item1);

            // Marking as read changes the state of the KGMessage objects passed in, so gift.state
            // reads Read right after the call.
            Assert.Equal(200, Result(cb => KGMessage.MarkAsReadMessages(unread, cb)).code);
            Assert.Equal(KGMessageState.Read, gift.state);
            Assert.Equal(0, KGGameWorld.Answer<Tuple<int>>(done => KGMessage.LoadUnreadMessageCount("inbox", (r, n) => done(Tuple.Create(n)))).Item1);
            // Deleting also updates the passed objects, and the message is still listed when
            // loading by the Deleted state.
            Assert.Equal(200, Result(cb => KGMessage.DeleteMessages(unread, cb)).code);
            Assert.Equal(KGMessageState.Deleted, gift.state);
            var deleted = KGGameWorld.Answer<List<KGMessage>>(done => KGMessage.LoadMessages("inbox", KGMessageState.Deleted, KGMessage.PageKeyInit, 10, (r, list, key, max, total) => done(list)));
            Assert.Equal(gift.messageId, Assert.Single(deleted).messageId);
        }

        [Fact]
        public void Coupon_TheScreenUsesTheTypedCode_WhoseGiftReachesTheMailbox()
        {
            KGGameWorld.NewPlayer();
            // UseCoupon gives back the result and an error value. A 200 with a null error means
            // the typed code was accepted.
            var (result, error) = KGGameWorld.UseCoupon("KG-JOB");
            Assert.Equal((200, null), (result.code, error));
            // After use, the KGCouponUI screen is no longer open.
            Assert.Null(KGGameWorld.Screen("KGCouponUI"));
            var messages = KGGameWorld.Answer<List<KGMessage>>(done => KGMessage.LoadMessages("inbox", KGMessageState.Unread, KGMessage.PageKeyInit, 10, (r, list, key, max, total) => done(list)));
            // The coupon's gift arrives as a message whose senderId is coupon, holding 500 gold.
            var gift = Assert.Single(messages, m => m.senderId == "coupon");
            Assert.Equal(new[] { ("gold", 500L) }, gift.items.Select(i => (i.itemCode, i.quantity)));
        }

        [Fact]
        public void StartingPromotions_ShowTheRunningOnes_AndApplyThemAsShownOrClicked()
        {
            // Clears the local record of shown promotions, so every running promotion is shown
            // again.
            KGInternalAPI.DeleteSkipDataInLocalDevice();
            KGGameWorld.NewPlayer();
            Tuple<KGResult, string> answer = null;
            KGPromotion.ShowStartingPromotionPopups((r, url) => answer = Tuple.Create(r, url));
            // Shown collects the promotions from the KGPromotionUI objects at the scene root.
            // Three must open, with sequences 101 to 103.
            Assert.True(SdkTestHost.Frames(() => Shown().Count == 3));
            Assert.Equal(new[] { 101, 102, 103 }, Shown().Select(p => p.sequence).OrderBy(s => s));

            KGGameWorld.Press(Screen(102), "Layer/Image");             // a click applies the click promotion
            // The condition is never true, so frames run up to the limit of 300, which gives the
            // click's work time to finish before the screens are closed.
            SdkTestHost.Frames(() => false, 300);
            foreach (var seq in new[] { 101, 102, 103 })
                KGGameWorld.Press(Screen(seq), "Layer/CloseButton");
            // Once all three screens are closed, the callback gives 200 and the link of the
            // clicked promotion 102.
            Assert.True(SdkTestHost.Frames(() => answer != null));
            Assert.Equal((200, "midavexlink://hero/102"), (answer.Item1.code, answer.Item2));

            var messages = KGGameWorld.Answer<List<KGMessage>>(done => KGMessage.LoadMessages("", KGMessageState.Unread, KGMessage.PageKeyInit, 10, (r, list, key, max, total) => done(list)));
            Assert.Equal("Festival gift", Assert.Single(messages, m => m.senderId == "promotion").title);   // the show promotion was applied

            var ending = KGGameWorld.Answer<Tuple<KGResult, string>>(done => KGPromotion.ShowEndingPromotionPopups((r, url) => done(Tuple.Create(r, url))));
            // Ending popups aren't served on the desktop and answer NotSupported.
            Assert.Equal(KGResultCode.NotSupported, ending.Item1.code);
        }

        /// <summary>
        /// Only root objects of the active scene are searched, and a KGPromotionUI whose promotion
        /// is null is skipped.
        /// </summary>
        internal static List<Impl.KGPromotion> Shown() =>
            UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
                .Select(g => g.GetComponent<Impl.Unity.KGPromotion.KGPromotionUI>()).Where(ui => ui != null && ui.promotion != null).Select(ui => ui.promotion).ToList();

        /// <summary>
        /// The ?. chain passes over roots without the component or without a promotion, and First
        /// throws if no screen has that sequence.
        /// </summary>
        internal static UnityEngine.GameObject Screen(int seq) =>
            UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
                .First(g => g.GetComponent<Impl.Unity.KGPromotion.KGPromotionUI>()?.promotion?.sequence == seq);

        [Fact]
        public void Push_OptionsAreKeptOnTheDesktop()
        {
            // The enabled flag for each option is stored on the desktop and read back
            // synchronously by IsEnablePush.
            Assert.Equal(200, Result(cb => KGPush.EnablePush(KGPushOption.Night, true, cb)).code);
            Assert.True(KGPush.IsEnablePush(KGPushOption.Night));
            Assert.Equal(200, Result(cb => KGPush.EnablePush(KGPushOption.Night, false, cb)).code);
            Assert.False(KGPush.IsEnablePush(KGPushOption.Night));
        }

        [Fact]
        public void OnlinePushListener_ReceivesThePushTheServerSends()
        {
            var player = KGGameWorld.NewPlayer();
            var received = new List<string>();
            // The listener reads text from the message dictionary the server pushed.
            Action<Dictionary<string, object>> listener = m => received.Add((string)m["text"]);
            KGSession.RegisterOnlinePushListener(listener);
            try
            {
                // A count of 1 shows the push reached this player's online session, and the
                // listener is then awaited on frames.
                Assert.Equal(1, SendPush(player, "raid"));
                Assert.True(SdkTestHost.Frames(() => received.Count == 1));
                Assert.Equal("raid", received[0]);
            }
            finally
            {
                KGSession.UnregisterOnlinePushListener(listener);
            }
        }

        /// <summary>Asks the stand-in to push to the player's session: how many players were online.</summary>
        internal static int SendPush(string playerId, string text)
        {
            // The body names the app, its secret, the target player ids and the message, and the
            // server answers with a sent count.
            var body = new System.Text.Json.Nodes.JsonObject
            {
                ["appId"] = KGGameWorld.AppId, ["appSecret"] = "secret-1", ["playerIds"] = new System.Text.Json.Nodes.JsonArray(playerId),
                ["message"] = new System.Text.Json.Nodes.JsonObject { ["text"] = text },
            };
            // Posts with HttpClient and blocks on Result, going straight to the server rather than
            // through the SDK.
            var answer = new HttpClient().PostAsync(SdkTestHost.Server.Url + "/kg/push/online", new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")).Result;
            // The sent field of the answer is read as an int.
            return (int)System.Text.Json.Nodes.JsonNode.Parse(answer.Content.ReadAsStringAsync().Result)["sent"];
        }

        [Fact]
        public void Logs_AreWrittenForThePlayer_AndTheLatencyChecksAnswerAtOnce()
        {
            KGGameWorld.NewPlayer();
            var log = new Dictionary<string, object> { { "category", "stage" }, { "action", "clear" } };
            // Each log call answers 200 for the logged-in player. The two latency checks return
            // their KGResult directly instead of through a callback.
            Assert.Equal(200, Result(cb => KGLog.WriteActionLog(log, cb)).code);
            Assert.Equal(200, Result(cb => KGLog.WriteNetworkLog(new Dictionary<string, object> { { "latency", 12 } }, cb)).code);
            Assert.Equal(200, Result(cb => KGLog.WriteRoundLog(new Dictionary<string, object> { { "round", 1 } }, cb)).code);
            Assert.Equal(200, Result(cb => KGLog.WriteItemLog(new Dictionary<string, object> { { "itemCode", "gem" } }, cb)).code);
            Assert.Equal(200, Result(cb => KGLog.WriteResourceLog(new Dictionary<string, object> { { "gold", 5 } }, cb)).code);
            Assert.Equal(200, KGLog.StartLatencyCheck("stage", "load").code);
            Assert.Equal(200, KGLog.StopLatencyCheck("stage", "load", "first").code);
            // The new cohort1 value is confirmed by running frames until it reads back.
            KGLog.playerGameData.cohort1 = "spring";
            Assert.True(SdkTestHost.Frames(() => KGLog.playerGameData.cohort1 == "spring"));
        }

        [Fact]
        public void DesktopNotSupportedCalls_AnswerAtOnce()
        {
            // Permission, share and invitation each answer NotSupported on the desktop through
            // their callbacks.
            var permission = KGGameWorld.Answer<KGResult>(done => KGApplication.RequestPermission("android.permission.CAMERA", (r, granted) => done(r)));
            var share = Result(cb => KGSNSShare.ShareContentsLink("code-1", cb));
            var invitation = Result(cb => KGInvitation.ShowShareView(cb));
            Assert.Equal(new[] { KGResultCode.NotSupported, KGResultCode.NotSupported, KGResultCode.NotSupported }, new[] { permission.code, share.code, invitation.code });
        }
    }
}
