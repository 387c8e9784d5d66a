/*
 * Exercises the socket session of the Impl layer against the socket server of ImplTestHost. The
 * first test logs in by device over the session and checks that heartbeats are sent only while
 * frames run. It then logs out through a frame handler that answers the logout URI. The second
 * test opens a connection directly and holds three requests at the server. It answers them out of
 * order, showing that replies are matched by txNo and that an unanswered request fails after the
 * infodesk's timeout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Midavex.Impl.Internal;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Midavex.Impl.Tests
{
    public class SessionTests
    {
        public SessionTests() { ImplTestHost.Init(); }

        [Fact]
        public void StartAndDeviceLogin_OverTheSession_ThenHeartbeatsComeWithFrames()
        {
            ImplTestHost.Start();
            // The infodesk that the test host serves picks the wss connection type, and the calls
            // below go over that session.
            Assert.Equal("wss", NZCore.instance.infodesk.GetDictionary()["serverConnectionType"]);
            Assert.False(KGSession.isLoggedIn);

            NZResult login = null;
            KGSession.DeviceLogin(r => login = r);
            Assert.True(ImplTestHost.Frames(() => login != null));
            Assert.Equal(200, login.code);
            Assert.True(KGSession.isLoggedIn);
            Assert.Equal("player1", NZCore.instance.localPlayer.playerId);
            Assert.Equal("en", KGSystem.languageCode);                     // the system language in the Linux editor

            // The heartbeat timer (infodesk heartbeatInterval 100 ms) only fires from a frame.
            int Beats() => ImplTestHost.Socket.Uris.Count(u => u == "presence://v2/player/heartbeat");
            var before = Beats();
            // 250 ms is more than two 100 ms intervals, so a timer running off-frame would have
            // added at least two beats here.
            Thread.Sleep(250);
            Assert.Equal(before, Beats());
            Assert.True(ImplTestHost.Frames(() => Beats() > before, 2000));

            NZResult logout = null;
            // frame[0] holds the request URI. This handler answers only the logout frame, with an
            // empty object as contents.
            ImplTestHost.Socket.OnFrame = (session, frame) =>
            {
                if ((string)frame[0] != "auth://v3/zat/logout") return false;
                session.Reply(frame, 200, new { });
                return true;
            };
            KGSession.Logout(r => logout = r);
            Assert.True(ImplTestHost.Frames(() => logout != null));
            // The handler is removed before the asserts, so a failed assert doesn't leave it
            // installed on the shared socket server.
            ImplTestHost.Socket.OnFrame = null;
            Assert.False(KGSession.isLoggedIn);
        }

        [Fact]
        public void Replies_AreMatchedToRequestsByTxNo_AndAnUnansweredRequestTimesOut()
        {
            ImplTestHost.Start();
            NZResult opened = null;
            var connection = NZCore.instance.sessionConnection;
            connection.Open(ImplTestHost.Socket.Url, r => opened = r);
            Assert.True(ImplTestHost.Frames(() => opened != null));
            Assert.Equal(200, opened.code);

            var held = new List<(SocketServer.Session session, JArray frame)>();
            ImplTestHost.Socket.OnFrame = (session, frame) =>
            {
                if (!((string)frame[0]).StartsWith("test://")) return false;
                lock (held) held.Add((session, frame));
                return true;
            };
            var answers = new Dictionary<string, (NZResult result, Dictionary<string, object> content)>();
            foreach (var name in new[] { "first", "second", "silent" })
                connection.Send(new NZSessionRequest("test://" + name, "", new Dictionary<string, object> { { "name", name } }),
                    (r, c) => answers[name] = (r, c));
            // held[0] and held[1] are taken as first and second in arrival order, which follows
            // the order of the Send calls on the one connection.
            Assert.True(ImplTestHost.Frames(() => { lock (held) return held.Count == 3; }));

            // Answered in reverse order; a reply with an unknown txNo is dropped.
            var (session, first) = held[0];
            var second = held[1].frame;
            session.Reply(second, 201, new { who = "second" });
            // The reply with txNo 12345 matches no pending request, so it must not complete the
            // first one. The next line answers that request with its own txNo.
            session.Reply(first, 200, new { who = "first" }, txNo: 12345);
            session.Reply(first, 200, new { who = "first" });

            Assert.True(ImplTestHost.Frames(() => answers.Count == 3));
            ImplTestHost.Socket.OnFrame = null;
            Assert.Equal((201, "second"), (answers["second"].result.code, answers["second"].content["who"]));
            Assert.Equal((200, "first"), (answers["first"].result.code, answers["first"].content["who"]));
            // The third request never gets a reply, yet its callback still arrives, through the
            // timeout path, with code 2001 and no contents.
            Assert.Equal(2001, answers["silent"].result.code);   // after the infodesk's sessionTimeout (300 ms)
            Assert.Null(answers["silent"].content);
        }
    }
}
