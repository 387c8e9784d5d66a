/*
 * Checks the game rules behind the leaderboard, mailbox, coupon, promotion and push calls, with
 * most tests logging in a fresh guest through KGGameWorld. Every SDK call answers through a
 * callback, so the helpers pass it a setter and KGGameWorld.Answer runs frames until the value
 * arrives. The boards, mailbox, coupons and promotions the tests expect are the ones KGGameWorld
 * seeds into the server's app data. Each test starts with SdkTestHost.Init and ends with a logout,
 * so no player carries into the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>The rules under the game jobs: rank order, message states and pages, coupon errors, promotion display.</summary>
    public class KGGameRuleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Init runs before every one; Dispose's
        /// logout does nothing when no one is logged in.
        /// </summary>
        public KGGameRuleTests() { SdkTestHost.Init(); }

        public void Dispose() => KGGameWorld.LogOut();

        /// <summary>
        /// Adapts a call that takes a KGResultCallback to Answer: the callback's result is passed
        /// on, and Answer fails the test if it never arrives.
        /// </summary>
        static KGResult Result(Action<KGResultCallback> call) => KGGameWorld.Answer<KGResult>(done => call(r => done(r)));

        /// <summary>
        /// Only the list of the rankings callback is kept; its result and total are dropped.
        /// </summary>
        static List<KGRankingInfo> Rankings(string board, int begin, int end) =>
            KGGameWorld.Answer<List<KGRankingInfo>>(done => KGLeaderboard.LoadRankings(board, begin, end, (r, list, total) => done(list)));

        /// <summary>
        /// Packs result, list, next page key and total into one tuple, Item1 to Item4; the
        /// callback's max argument is dropped.
        /// </summary>
        static Tuple<KGResult, List<KGMessage>, long, int> Messages(string box, KGMessageState states, long pageKey, int count) =>
            KGGameWorld.Answer<Tuple<KGResult, List<KGMessage>, long, int>>(done =>
                KGMessage.LoadMessages(box, states, pageKey, count, (r, list, key, max, total) => done(Tuple.Create(r, list, key, total))));

        [Fact]
        public void Ranks_FollowTheBoardsOrder_KeepTheBestReport_AndShareEqualScores()
        {
            // kg-desc is seeded with DESC sorting and kg-asc with ASC, so the better score is the
            // higher one on the first board and the lower one on the second.
            var a = KGGameWorld.NewPlayer();
            Result(cb => KGLeaderboard.ReportScore("kg-desc", 500, cb));
            Result(cb => KGLeaderboard.ReportScore("kg-desc", 300, cb));        // lower: the best stays
            Result(cb => KGLeaderboard.ReportScore("kg-asc", 30, cb));
            var b = KGGameWorld.NewPlayer();
            Result(cb => KGLeaderboard.ReportScore("kg-desc", 700, cb));
            Result(cb => KGLeaderboard.ReportScore("kg-asc", 20, cb));
            Result(cb => KGLeaderboard.ReportScore("kg-asc", 40, cb));           // higher on an ascending board: the best stays
            var c = KGGameWorld.NewPlayer();
            Result(cb => KGLeaderboard.ReportScore("kg-desc", 500, cb));

            // a and c both hold 500 and share rank 2; a's later 300 did not replace its 500.
            Assert.Equal(new[] { (b, 1, 700L), (a, 2, 500L), (c, 2, 500L) }, Rankings("kg-desc", 1, 10).Select(i => (i.playerId, i.rank, i.score)));
            // Begin and end pick positions 2 to 3 of the list, here the two entries tied at rank
            // 2.
            Assert.Equal(new[] { a, c }, Rankings("kg-desc", 2, 3).Select(i => i.playerId));
            Assert.Equal(new[] { (b, 1, 20L), (a, 2, 30L) }, Rankings("kg-asc", 1, 10).Select(i => (i.playerId, i.rank, i.score)));
            // Begin 3 after end 2 is refused with 400.
            var wrongRange = KGGameWorld.Answer<KGResult>(done => KGLeaderboard.LoadRankings("kg-desc", 3, 2, (r, list, total) => done(r)));
            Assert.Equal(400, wrongRange.code);
            // A board missing from the app's leaderboards answers 404.
            var unknown = KGGameWorld.Answer<KGResult>(done => KGLeaderboard.LoadRankings("no-such-board", 1, 2, (r, list, total) => done(r)));
            Assert.Equal(404, unknown.code);
        }

        [Fact]
        public void MessageStates_AreFilteredByTheFlags_AndExpiredOnesAreNeitherUnreadNorRead()
        {
            KGGameWorld.NewPlayer();
            Assert.Equal(200, KGGameWorld.UseCoupon("KG-SHORT").result.code);      // a gift valid for -1 days: expired at once
            // Unread and Read together select the live messages: only Welcome, though the coupon's
            // gift was delivered as well.
            var live = Messages("inbox", KGMessageState.Unread | KGMessageState.Read, KGMessage.PageKeyInit, 10);
            Assert.Equal(new[] { "Welcome" }, live.Item2.Select(m => m.title));
            var expired = Assert.Single(Messages("inbox", KGMessageState.Expired, KGMessage.PageKeyInit, 10).Item2);
            Assert.Equal(("Gone soon", KGMessageState.Expired), (expired.title, expired.state));
            // The unread count leaves the expired gift out and counts Welcome alone.
            Assert.Equal(1, KGGameWorld.Answer<Tuple<int>>(done => KGMessage.LoadUnreadMessageCount("inbox", (r, n) => done(Tuple.Create(n)))).Item1);

            // Both are marked in one call, but only the live one changes state.
            Result(cb => KGMessage.MarkAsReadMessages(new List<KGMessage> { live.Item2[0], expired }, cb));
            Assert.Empty(Messages("inbox", KGMessageState.Unread, KGMessage.PageKeyInit, 10).Item2);
            Assert.Equal("Welcome", Assert.Single(Messages("inbox", KGMessageState.Read, KGMessage.PageKeyInit, 10).Item2).title);
            Assert.Single(Messages("inbox", KGMessageState.Expired, KGMessage.PageKeyInit, 10).Item2);   // still expired, not read
            // Messages are kept per box: other-box holds neither the read Welcome nor the expired
            // gift.
            Assert.Empty(Messages("other-box", KGMessageState.Read | KGMessageState.Expired, KGMessage.PageKeyInit, 10).Item2);
        }

        [Fact]
        public void Messages_ComeInPages_NewestFirst()
        {
            KGGameWorld.NewPlayer();
            Assert.Empty(Messages("inbox", KGMessageState.Deleted, KGMessage.PageKeyInit, 10).Item2);   // delivers the gift
            // The coupon adds a second unread message, newer than Welcome.
            Assert.Equal(200, KGGameWorld.UseCoupon("KG-JOB-PAGE").result.code);
            // A count of 1 gives one message per page; Item4 is the total over all pages, here 2.
            var first = Messages("inbox", KGMessageState.Unread, KGMessage.PageKeyInit, 1);
            Assert.Equal(("Page gift", 2), (Assert.Single(first.Item2).title, first.Item4));
            // A key other than PageKeyEnd means more pages follow, and it is passed back to get
            // the next one.
            Assert.NotEqual(KGMessage.PageKeyEnd, first.Item3);
            var second = Messages("inbox", KGMessageState.Unread, first.Item3, 1);
            Assert.Equal(("Welcome", KGMessage.PageKeyEnd), (Assert.Single(second.Item2).title, second.Item3));
            // A page size of 0 is refused with 4000.
            Assert.Equal(4000, Messages("inbox", KGMessageState.Unread, KGMessage.PageKeyInit, 0).Item1.code);
        }

        [Fact]
        public void CouponScreen_ShowsTheErrorOfEachRefusedCode()
        {
            KGGameWorld.NewPlayer();
            // The first player redeems KG-USED; a second new player then gets the already-used
            // error, so the code is spent for everyone.
            Assert.Equal(200, KGGameWorld.UseCoupon("KG-USED").result.code);
            KGGameWorld.NewPlayer();
            Assert.Equal("This code has already been used.", KGGameWorld.UseCoupon("KG-USED").error);
            Assert.Equal("This code is invalid. Please check it again.", KGGameWorld.UseCoupon("NO-SUCH-CODE").error);
            // KG-EARLY's beginTime is still ahead, so it shows the same invalid message as an
            // unknown code.
            Assert.Equal("This code is invalid. Please check it again.", KGGameWorld.UseCoupon("KG-EARLY").error);
            // KG-LATE's endTime 1000 is long past, which gives the expiration message instead.
            Assert.Equal("This expiration date of code has been passed.", KGGameWorld.UseCoupon("KG-LATE").error);
            // With an empty code the confirm only shows a prompt; the result comes from cancelling
            // the screen after the box is closed.
            var (result, error) = KGGameWorld.UseCoupon("");
            Assert.Equal((9001, "Please enter your coupon code."), (result.code, error));   // closed with Cancel
        }

        [Fact]
        public void StartingPromotions_AnAppliedOneIsNotShownAgain_NorOneSkippedForToday()
        {
            // Clears stored skip-for-today choices, so one left by an earlier run cannot hide 103
            // in the first round.
            KGInternalAPI.DeleteSkipDataInLocalDevice();
            KGGameWorld.NewPlayer();
            // Of the seeded starting popups only 101 to 103 appear: 104 has not begun, 105 has
            // ended, 106 lists only the appStore market and 107 is an ending popup.
            Assert.Equal(new[] { 101, 102, 103 }, ShowAndClose(close: new[] { 101, 102, 103 }));
            Assert.Equal(new[] { 102, 103 }, ShowAndClose(skipForToday: 103, click: 102, close: new[] { 102 }));   // 101 applied when shown
            Assert.Equal(new int[0], ShowAndClose(close: new int[0]));    // 102 applied by the click, 103 skipped for today
        }

        /// <summary>Shows the starting promotions; switches "don't show today" on one, clicks one, closes the others; the shown ones.</summary>
        static int[] ShowAndClose(int[] close, int skipForToday = 0, int click = 0)
        {
            // Set by the popups' callback; the URL it carries is not checked.
            Tuple<KGResult, string> answer = null;
            KGPromotion.ShowStartingPromotionPopups((r, url) => answer = Tuple.Create(r, url));
            // Waits until the expected screens are up, the ones to close plus the skipped one that
            // is not in close, or until the callback has already answered when nothing is shown.
            SdkTestHost.Frames(() => answer != null || KGGameJobTests.Shown().Count == close.Length + (skipForToday > 0 ? 1 : 0));
            SdkTestHost.Frames(() => false, 300);       // on screen for a while: a show promotion is applied as it starts
            // Sorted by sequence, so the order in which the screens came up does not matter.
            var shown = KGGameJobTests.Shown().Select(p => p.sequence).OrderBy(s => s).ToArray();
            if (skipForToday > 0)
                KGGameJobTests.Screen(skipForToday).transform.Find("Layer/Toggle").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            if (click > 0)
            {
                // Pressing the image applies a click promotion; the wait that follows lets that
                // finish before the screen is closed.
                KGGameWorld.Press(KGGameJobTests.Screen(click), "Layer/Image");
                SdkTestHost.Frames(() => false, 300);
            }
            foreach (var seq in close)
                KGGameWorld.Press(KGGameJobTests.Screen(seq), "Layer/CloseButton");
            // The callback must come, with 200, once the screens are handled, and no popup may be
            // left.
            Assert.True(SdkTestHost.Frames(() => answer != null));
            Assert.Equal(200, answer.Item1.code);
            Assert.Empty(KGGameJobTests.Shown());
            return shown;
        }

        [Fact]
        public void OnlinePushListeners_AfterAnUnregister_TheOthersAndANewOneStillReceive()
        {
            var player = KGGameWorld.NewPlayer();
            var received = new List<string>();
            // Each listener tags the text with its own name, so the list shows which one received
            // each push.
            Action<Dictionary<string, object>> first = m => received.Add("first " + m["text"]), second = m => received.Add("second " + m["text"]);
            KGSession.RegisterOnlinePushListener(first);
            KGSession.RegisterOnlinePushListener(second);
            // Only first is removed; second must still receive one.
            KGSession.UnregisterOnlinePushListener(first);
            KGGameJobTests.SendPush(player, "one");
            Assert.True(SdkTestHost.Frames(() => received.Count == 1));
            // With second gone and first registered again, two must reach first alone.
            KGSession.UnregisterOnlinePushListener(second);
            KGSession.RegisterOnlinePushListener(first);
            KGGameJobTests.SendPush(player, "two");
            Assert.True(SdkTestHost.Frames(() => received.Count == 2));
            // The last listener is removed so that none outlives the test.
            KGSession.UnregisterOnlinePushListener(first);
            Assert.Equal(new[] { "second one", "first two" }, received);
        }

        [Fact]
        public void GameCalls_WithoutALogin_AnswerNotAuthorized()
        {
            // Starts the SDK with no login after it, so every call below runs without a player.
            SdkTestHost.Start(out _);
            Assert.Equal(3002, Result(cb => KGLeaderboard.ReportScore("kg-job", 1, cb)).code);
            var rankings = KGGameWorld.Answer<Tuple<KGResult, List<KGRankingInfo>>>(done => KGLeaderboard.LoadRankings("kg-job", 1, 2, (r, list, total) => done(Tuple.Create(r, list))));
            // A refused load still answers an empty list, not null.
            Assert.Equal((3002, 0), (rankings.Item1.code, rankings.Item2.Count));
            var mine = KGGameWorld.Answer<Tuple<KGResult, KGRankingInfo>>(done => KGLeaderboard.LoadMyRanking("kg-job", (r, info, total) => done(Tuple.Create(r, info))));
            Assert.Equal((3002, null), (mine.Item1.code, mine.Item2));
            var messages = Messages("inbox", KGMessageState.Unread, KGMessage.PageKeyInit, 10);
            Assert.Equal((3002, 0), (messages.Item1.code, messages.Item2.Count));
            // Even an empty item log is refused without a login.
            Assert.Equal(3002, Result(cb => KGLog.WriteItemLog(new Dictionary<string, object>(), cb)).code);
        }

        [Fact]
        public void OverTheOpenApi_TheGameCallsAnswerAsOnTheSession()
        {
            // The app's record on the test server; its serverConnectionType takes effect when
            // NewPlayer starts the SDK.
            var app = SdkTestHost.Server.Data.App(KGGameWorld.AppId);
            app["serverConnectionType"] = "https";
            try
            {
                var player = KGGameWorld.NewPlayer();
                Assert.Equal(200, Result(cb => KGLeaderboard.ReportScore("kg-http", 5, cb)).code);
                var mine = KGGameWorld.Answer<KGRankingInfo>(done => KGLeaderboard.LoadMyRanking("kg-http", (r, info, total) => done(info)));
                Assert.Equal((player, 5L), (mine.playerId, mine.score));
                Assert.Equal("Welcome", Assert.Single(Messages("inbox", KGMessageState.Unread, KGMessage.PageKeyInit, 10).Item2).title);
            }
            finally
            {
                // Logs out before switching back to wss and restarting, so later tests find a
                // started SDK with no player.
                KGGameWorld.LogOut();
                app["serverConnectionType"] = "wss";
                SdkTestHost.Start(out _);
            }
        }
    }
}
