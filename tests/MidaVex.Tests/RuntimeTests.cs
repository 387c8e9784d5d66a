/*
 * Exercises the SDK runtime through xUnit tests. One test covers init and login, whose answer is
 * queued for the main thread and only runs while TestHost steps frames. Others cover the
 * three-slot Tube request and reply JSON, a RequestPool subclass that matches replies to pending
 * callbacks by txNo, notification routing by URI in BrokerManager, and reading a player's
 * connected IdP list. Several tests touch static SDK state, such as the notification listener and
 * the AsyncManager queue, and rely on tests running one at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MidaVex.API;
using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;
using Xunit;

namespace MidaVex.Tests
{
    public class RuntimeTests
    {
        /// <summary>
        /// Reading TestHost.Root runs TestHost's static constructor, which sets
        /// StandInHost.ProjectFolder before any SDK call in the test.
        /// </summary>
        public RuntimeTests() { _ = TestHost.Root; }

        [Fact]
        public void InitSdkAndLogin_AnswerOnTheMainThread_NotSupportedWithoutEditorSdk()
        {
            MILATRAApplication.InitSDK();
            MILATRAResult result = null;
            int callbackThread = -1;
            // The callback records the result and the managed id of the thread it ran on, so the
            // test can check it ran on the test thread during a frame.
            MILATRAPlayer.Login(r => { result = r; callbackThread = Thread.CurrentThread.ManagedThreadId; });
            Assert.Null(result); // queued for the main thread, not run inline
            // With the default count this is three StandInHost steps, and the queued callback runs
            // during them.
            TestHost.Frames();
            Assert.Equal(MILATRAResultCode.NotSupported, result.Code);
            Assert.False(result.IsSuccess);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, callbackThread);
            // InitSDK is expected to have created a scene object with this name.
            Assert.NotNull(UnityEngine.GameObject.Find("SdkGameObject"));
        }

        [Fact]
        public void TubeRequest_And_Reply_RoundTrip()
        {
            var request = new TubeRequest("Tube://Application.optionValue", new Dictionary<string, object> { { "key", "k1" } });
            // The built text is a JSON array of three slots: the URI, a header holding txNo, and
            // the parameter dictionary.
            var sent = JsonUtil.JsonToObject<List<object>>(request.BuildForTubeProtocol());
            Assert.Equal("Tube://Application.optionValue", sent[0]);
            // The parsed txNo has no fixed numeric type, so Convert.ToInt32 makes it comparable
            // with the int TxNo.
            Assert.Equal(request.TxNo, Convert.ToInt32(((Dictionary<string, object>)sent[1])["txNo"]));
            Assert.Equal("k1", ((Dictionary<string, object>)sent[2])["key"]);

            // Doubled braces in the interpolated string are literal JSON braces; the body slot
            // carries code, message and content.result.
            var reply = TubeResult.CreateFromJson($"[\"Tube://Application.optionValue\",{{\"txNo\":{request.TxNo}}},{{\"code\":200,\"message\":\"\",\"content\":{{\"result\":42}}}}]");
            Assert.Equal(request.TxNo, reply.TxNo);
            Assert.Equal(200, reply.Body.Code);
            // GetResult converts the same stored result to each requested type, 42 and "42".
            Assert.Equal(42, reply.Body.GetResult<int>());
            Assert.Equal("42", reply.Body.GetResult<string>());

            // Text that is not JSON still yields a TubeResult, marked with ClientException, rather
            // than throwing.
            var broken = TubeResult.CreateFromJson("not json");
            Assert.Equal(MILATRAResultCode.ClientException, broken.Body.Code);
        }

        /// <summary>
        /// Records requests instead of sending them, so ProcessResponse can be driven with
        /// hand-written reply strings.
        /// </summary>
        class RecordingPool : RequestPool
        {
            public readonly List<TubeRequest> Sent = new List<TubeRequest>();
            public override void OnRequest(TubeRequest request) => Sent.Add(request);
            public override TubeResult OnResponse(string result) => TubeResult.CreateFromJson(result);
        }

        static string Reply(int txNo, int code) => $"[\"Tube://X.y\",{{\"txNo\":{txNo}}},{{\"code\":{code},\"content\":{{}}}}]";

        [Fact]
        public void RequestPool_MatchesRepliesByTxNo()
        {
            var pool = new RecordingPool();
            var answers = new Dictionary<string, int>();
            var first = new TubeRequest("Tube://X.a", null);
            var second = new TubeRequest("Tube://X.b", null);
            pool.Request(first, r => answers["a"] = r.Body.Code);
            pool.Request(second, r => answers["b"] = r.Body.Code);
            Assert.Equal(2, pool.Sent.Count);

            pool.ProcessResponse(Reply(second.TxNo, 200));
            // With txNo 1 and 2, for example, this is 4, which matches neither pending request.
            pool.ProcessResponse(Reply(first.TxNo + second.TxNo + 1, 9999)); // nobody waits for it
            // Matched callbacks are queued on AsyncManager; flushing runs them so answers can be
            // checked.
            AsyncManager.Instance.FlushQueuedActions();
            Assert.Equal(new Dictionary<string, int> { { "b", 200 } }, answers);

            pool.ProcessResponse(Reply(first.TxNo, 5001));
            pool.ProcessResponse(Reply(first.TxNo, 200)); // a second reply finds no callback
            AsyncManager.Instance.FlushQueuedActions();
            // Still 5001, so the first matching reply removed the callback for that txNo.
            Assert.Equal(5001, answers["a"]);
        }

        [Fact]
        public void Notifications_AreRoutedByUri()
        {
            Dictionary<string, object> pushed = null;
            MILATRAApplication.OnlineNotificationListener = d => pushed = d;
            // A Noti URI other than notifyOnlinePushMessage does not reach the listener.
            BrokerManager.OnResponse("[\"Noti://Other.event\",{\"txNo\":0},{\"code\":200,\"content\":{\"result\":{\"m\":\"x\"}}}]");
            Assert.Null(pushed);
            BrokerManager.OnResponse("[\"Noti://Application.notifyOnlinePushMessage\",{\"txNo\":0},{\"code\":200,\"content\":{\"result\":{\"m\":\"hello\"}}}]");
            Assert.Equal("hello", pushed["m"]);

            // The listener is static, so it is cleared here before later tests run.
            MILATRAApplication.OnlineNotificationListener = null;
            pushed = null;
            BrokerManager.OnResponse("[\"Noti://Application.notifyOnlinePushMessage\",{\"txNo\":0},{\"code\":200,\"content\":{\"result\":{\"m\":\"again\"}}}]");
            Assert.Null(pushed);
        }

        [Fact]
        public void Player_ConnectedIdpList_ReadsTheJsonList()
        {
            // "unknown" has no MILATRAIdpCode and is left out, while the order of known entries is
            // kept.
            var player = new MILATRAPlayer(JsonUtil.JsonToObject<Dictionary<string, object>>(
                "{\"playerId\":\"p1\",\"connectedIdpList\":[\"guest\",\"obnenix\",\"unknown\"]}"));
            Assert.Equal(new List<MILATRAIdpCode> { MILATRAIdpCode.Guest, MILATRAIdpCode.Obnenix }, player.ConnectedIdpList);
        }
    }
}
