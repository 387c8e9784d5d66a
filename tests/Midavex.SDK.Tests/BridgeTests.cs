/*
 * Tests InterfaceBroker, the bridge between the SDK's API classes and a native implementation.
 * OnDevice swaps in a recording native implementation and a device platform for one test body,
 * then restores both. The tests read the JSON requests it recorded and feed answers back through
 * NotifyResponse. Other tests run on the desktop implementation, where unrouted requests answer
 * NotSupported. They also check worker-thread actions and futures.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.SDK.Internal;
using UnityEngine;
using Xunit;

namespace Midavex.SDK.Tests
{
    /// <summary>The bridge's rules: answers matched by txNo, the desktop's NotSupported routing, futures completed.</summary>
    public class BridgeTests
    {
        public BridgeTests() { SdkTestHost.Init(); }

        /// <summary>A native SDK that keeps the requests and answers sync ones with the given JSON.</summary>
        sealed class RecordingNative : IInterfaceBrokerImpl
        {
            /// <summary>
            /// Each request's JSON is parsed back into a dictionary, so the tests can read its uri
            /// and txNo.
            /// </summary>
            public readonly List<Dictionary<string, object>> Requests = new List<Dictionary<string, object>>();
            /// <summary>
            /// RequestSync returns this as-is every time, and tests change it between calls to set
            /// the next answer.
            /// </summary>
            public string SyncAnswer;
            public bool isAsyncSupported => true;
            public string protocolVersion => "1";
            public string RequestSync(string request) { Requests.Add(KGJson.JsonToObject<Dictionary<string, object>>(request)); return SyncAnswer; }
            public void RequestAsync(string request) => Requests.Add(KGJson.JsonToObject<Dictionary<string, object>>(request));
        }

        /// <summary>
        /// Saves the current broker implementation and StandInHost.Platform, sets the given ones
        /// for the test, and restores both in finally even when an assert throws. Both are static
        /// and shared with the other tests.
        /// </summary>
        static void OnDevice(RuntimePlatform platform, RecordingNative native, Action test)
        {
            var desktop = InterfaceBroker.impl;
            var before = StandInHost.Platform;
            StandInHost.Platform = platform;
            InterfaceBroker.impl = native;
            try { test(); }
            finally
            {
                InterfaceBroker.impl = desktop;
                StandInHost.Platform = before;
            }
        }

        [Fact]
        public void AsyncAnswers_GoToTheRequestOfTheirTxNo_InAnyOrder()
        {
            var native = new RecordingNative();
            OnDevice(RuntimePlatform.Android, native, () =>
            {
                KGResult resumed = null, paused = null;
                Dictionary<string, object> content = null;
                // Both requests go to the native side right away and stay pending. Their txNo
                // values are read from the recorded JSON and echoed in the answers below.
                KGSession.Resume(r => resumed = r);
                InterfaceBroker.RequestAsync("Zinny://Session.pause", () => null, c => content = c, r => paused = r);
                Assert.Equal("Zinny://Session.resume", native.Requests[0]["uri"]);
                var resumeTx = native.Requests[0]["txNo"];
                var pauseTx = native.Requests[1]["txNo"];

                // The pause answer is fed before the resume answer, the reverse of the send order.
                // Its contents {"n":1} reach the content callback.
                InterfaceBroker.NotifyResponse("{\"uri\":\"Zinny://Session.pause\",\"txNo\":" + pauseTx + ",\"result\":{\"code\":200,\"description\":\"\"},\"contents\":{\"n\":1}}");
                InterfaceBroker.NotifyResponse("{\"uri\":\"Zinny://Session.resume\",\"txNo\":987654,\"result\":{\"code\":200,\"description\":\"\"}}");
                Assert.Null(resumed);                  // an unknown txNo answers nothing
                // A non-200 code and its description pass unchanged into the result given to the
                // callback.
                InterfaceBroker.NotifyResponse("{\"uri\":\"Zinny://Session.resume\",\"txNo\":" + resumeTx + ",\"result\":{\"code\":1001,\"description\":\"offline\"}}");

                Assert.Equal(200, paused.code);
                Assert.Equal(1, content["n"]);
                Assert.Equal(1001, resumed.code);
                Assert.Equal("offline", resumed.description);
            });
        }

        [Fact]
        public void NotiMessages_GoToTheirHandler()
        {
            var messages = new List<Dictionary<string, object>>();
            Action<Dictionary<string, object>> listener = messages.Add;
            KGSession.RegisterOnlinePushListener(listener);
            try
            {
                InterfaceBroker.NotifyResponse("{\"uri\":\"Noti://Session.notifyOnlinePushMessage\",\"result\":{\"code\":200},\"contents\":{\"message\":{\"text\":\"hi\"}}}");
                Assert.Equal("hi", Assert.Single(messages)["text"]);
            }
            finally
            {
                // Unregistering in finally keeps this listener from collecting pushes during later
                // tests.
                KGSession.UnregisterOnlinePushListener(listener);
            }
        }

        [Fact]
        public void SyncGets_OnADevice_ReadTheAnswersValue_AndFallBackToTheDefault()
        {
            // A sync getter reads contents.value from the answer, which here is a string.
            var native = new RecordingNative { SyncAnswer = "{\"result\":{\"code\":200},\"contents\":{\"value\":\"game.device:7001\"}}" };
            OnDevice(RuntimePlatform.IPhonePlayer, native, () =>
            {
                Assert.Equal("game.device:7001", KGAppOption.gameServerAddress);
                // The sync getter also goes through the native side, so its URI is recorded like
                // an async request.
                Assert.Equal("Valrinor://AppOption.getGameServerAddress", native.Requests[0]["uri"]);
                native.SyncAnswer = "{\"result\":{\"code\":200},\"contents\":{\"value\":5}}";
                Assert.Equal(5L, KGInternalAPI.accessTokenExpiryTime);   // an Int32 answer read as Int64
                // A non-200 answer with no contents makes the getter fall back to its default,
                // false.
                native.SyncAnswer = "{\"result\":{\"code\":5001}}";
                Assert.False(KGAppOption.isInReview);
            });
        }

        [Fact]
        public void Desktop_AnswersUnroutedRequestsWithNotSupported()
        {
            KGResult login = null;
            KGGoogleGames.Login(r => login = r);       // a worker thread waits on the request's future
            Assert.True(SdkTestHost.Frames(() => login != null));
            // The desktop has no route for this login, so the result is NotSupported and the login
            // state stays false. The sync AccumulateValue call answers the same way.
            Assert.Equal(KGResultCode.NotSupported, login.code);
            Assert.False(KGGoogleGames.isLoggedIn);
            Assert.Equal(KGResultCode.NotSupported, KGLog.AccumulateValue("battle", "win", 1).code);
        }

        [Fact]
        public void Desktop_AnswersBrokerOnlyRequestsFromTheImplementation()
        {
            // playerGameData is served by the desktop implementation itself rather than answered
            // NotSupported, and the new level is read back once frames have run.
            KGLog.playerGameData.level = 12;
            Assert.True(SdkTestHost.Frames(() => KGLog.playerGameData.level == 12));
            Assert.Null(KGLocalPlayer.currentPlayer);  // no login yet
        }

        [Fact]
        public void WorkerThreads_AnActionThatThrows_IsLogged_AndTheProcessGoesOn()
        {
            var ran = false;
            // The first action throws on a worker thread. The second one still running to the end
            // shows that the failure was contained and the async manager went on.
            Midavex.Base.Unity.KGAsyncManager.instance.RunAsync(() => throw new InvalidOperationException("work failed"));
            Midavex.Base.Unity.KGAsyncManager.instance.RunAsync(() => { System.Threading.Thread.Sleep(100); ran = true; });
            Assert.True(SdkTestHost.Frames(() => ran));
        }

        [Fact]
        public void Futures_AreProducedWhenTheAnswerArrives()
        {
            // Request returns a future at once. This URI isn't routed on the desktop, so the
            // future completes with NotSupported.
            var future = InterfaceBroker.Request("Zinny://Internal.changeAppId", () => null);
            Assert.Equal(KGResultCode.NotSupported, future.Acquire().code);   // Acquire runs the main-thread queue while it waits
        }
    }
}
