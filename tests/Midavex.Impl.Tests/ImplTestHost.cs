/*
 * Builds one shared host for the Midavex.Impl tests. The static constructor raises the thread pool
 * minimum, creates a fresh temporary project folder, and writes SDK settings into
 * KGPlatform.SharedData. It then starts an HTTP server and a websocket server on free loopback
 * ports, points the NZCore configuration URLs at them, and creates KGInternalMono. Tests call Init
 * to run that constructor, Start to run SDK startup, and Frames to step StandInHost until a
 * condition holds. Both servers record every path or URI and let a test answer first through
 * Handler or OnFrame; the assembly disables parallel tests because this state is shared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Midavex;
using Midavex.Base;
using Midavex.Impl.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Midavex.Impl.Tests
{
    /// <summary>
    /// One Unity-like host for every test: a temporary project folder, the SDK settings, the KGInternalMono that drives
    /// NZLifecycleListener, and the platform's HTTP (infodesk, open API) and session socket served on 127.0.0.1.
    /// </summary>
    static class ImplTestHost
    {
        public static readonly HttpServer Http;
        public static readonly SocketServer Socket;
        static readonly KGInternalMono mono;

        public static readonly Dictionary<string, object> Infodesk = new Dictionary<string, object>
        {
            { "appVerStatus", "noNeedToUpdate" }, { "verRecent", "1.0.0" }, { "svcStatus", "open" }, { "serverConnectionType", "wss" },
            { "sessionTimeout", 300 }, { "heartbeatInterval", 100 }, { "stopAutoRefreshInfodesk", true },
            { "zatRefreshIntervalMin", "0" }, { "notices", new object[0] }, { "supportedFeatures", new[] { "maintenance", "urgentNotice" } },
        };

        static ImplTestHost()
        {
            // As in the SDK tests: websocket-sharp's blocking IsAlive ping holds pool threads, and the 300 ms session timeout
            // leaves no room for a starved pool.
            ThreadPool.GetMinThreads(out var workers, out var ports);
            // Raises only the worker minimum, to at least 32 or the existing higher value; the I/O
            // port minimum is unchanged.
            ThreadPool.SetMinThreads(Math.Max(workers, 32), ports);
            // A GUID in the folder name keeps each run away from files left by earlier runs.
            StandInHost.ProjectFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "midavex-impl-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            KGDebug.Setup(false);
            // Editor settings use a fixed custom device key, and the configuration targets the
            // Sandbox server type.
            KGPlatform.SharedData = JsonConvert.SerializeObject(new
            {
                editorSDKConfiguration = new { useObnenixEditorLogin = false, javascriptKey = "", useCustomDeviceKey = true, deviceKey = "test-device" },
                configuration = new { appId = "app1", appSecret = "secret1", appVersion = "1.0.0", market = "editor", serverType = "Sandbox", debugLevel = "Error" },
            });
            // The servers are created before the configuration is set because their URLs hold the
            // ports they picked.
            Http = new HttpServer();
            Socket = new SocketServer();
            var configuration = NZCore.instance.configuration;
            configuration["infodeskUrl"] = Http.Url + "v2/app";
            configuration["openApiUrl"] = Http.Url.TrimEnd('/');
            configuration["sessionUrl"] = Socket.Url;
            mono = new GameObject("KGInternalMono").AddComponent<KGInternalMono>();
        }

        public static void Init() { }

        /// <summary>Runs frames until the condition holds (or 5 s pass).</summary>
        public static bool Frames(Func<bool> until, int timeoutMs = 5000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // The condition is checked before each step, so a condition already true returns at
            // once without a frame.
            while (!until())
            {
                // On timeout it returns false rather than throwing, leaving the assert to the
                // caller.
                if (DateTime.UtcNow > deadline) return false;
                StandInHost.Step();
                Thread.Sleep(5);
            }
            return true;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port, which is read and then released for
            // the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts the SDK (infodesk over HTTP, then auto-login, which finds no stored account).</summary>
        public static void Start()
        {
            NZResult result = null;
            // The notice callback continues at once, so notices never hold up startup.
            Midavex.Impl.KGSession.SetNoticeCallback((notices, status, url, next) => next());
            Midavex.Impl.KGSession.Start((r, authorized) => result = r);
            Assert.True(Frames(() => result != null));
            // The infodesk and device login answers above are expected to give a 200 start result.
            Assert.Equal(200, result.code);
        }
    }

    /// <summary>The open API and infodesk on 127.0.0.1; a test may answer a path itself through Handler.</summary>
    sealed class HttpServer
    {
        public readonly string Url;
        /// <summary>
        /// Every request path is recorded, including those a test Handler answers.
        /// </summary>
        public readonly ConcurrentQueue<string> Paths = new ConcurrentQueue<string>();
        public Func<HttpListenerContext, bool> Handler;
        readonly HttpListener listener = new HttpListener();

        public HttpServer()
        {
            Url = $"http://127.0.0.1:{ImplTestHost.FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                // Blocks until the next request arrives.
                var context = listener.GetContext();
                Paths.Enqueue(context.Request.Url.AbsolutePath);
                try
                {
                    // When Handler returns true, the default answers are skipped, so the handler
                    // must write the response itself.
                    if (Handler != null && Handler(context)) continue;
                    switch (context.Request.Url.AbsolutePath)
                    {
                        // The infodesk body wraps the Infodesk dictionary in status, desc and
                        // content.
                        case "/v2/app": Reply(context, 200, new { status = 200, desc = "OK", content = ImplTestHost.Infodesk }); break;
                        case "/service/v3/util/country/get": Reply(context, 200, new { country = "KR" }); break;
                        case "/service/v3/device/accessToken/create": Reply(context, 200, new { accessToken = "device-token" }); break;
                        default: Reply(context, 404, new { message = "not found" }); break;
                    }
                }
                catch (Exception) { }
            }
        }

        public static void Reply(HttpListenerContext context, int status, object body)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            // Closing the response sends it to the client.
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// The session socket on 127.0.0.1: frames [uri, header, body], answered [uri, {txNo}, {status, desc, content}] for
    /// the start and login requests. A test may take over with OnFrame (return true when it answered itself).
    /// </summary>
    sealed class SocketServer
    {
        public readonly string Url;
        public readonly ConcurrentQueue<string> Uris = new ConcurrentQueue<string>();
        public Func<Session, JArray, bool> OnFrame;
        readonly WebSocketServer server;

        public SocketServer()
        {
            var port = ImplTestHost.FreePort();
            Url = $"ws://127.0.0.1:{port}/session";
            server = new WebSocketServer(IPAddress.Loopback, port);
            // Each new session gets its Owner set to this server, so it can reach Uris and
            // OnFrame.
            server.AddWebSocketService<Session>("/session", s => s.Owner = this);
            server.Start();
        }

        public sealed class Session : WebSocketBehavior
        {
            internal SocketServer Owner;

            protected override void OnMessage(MessageEventArgs e)
            {
                var frame = JArray.Parse(e.Data);
                var uri = (string)frame[0];
                Owner.Uris.Enqueue(uri);
                // OnFrame runs before the defaults; returning true skips them.
                if (Owner.OnFrame != null && Owner.OnFrame(this, frame)) return;
                var player = new Dictionary<string, object> { { "playerId", "player1" } };
                // URIs not listed here get no reply.
                switch (uri)
                {
                    case "infodesk://v2/getAppClient": Reply(frame, 200, ImplTestHost.Infodesk); break;
                    case "auth://v3/auth/loginZinnyDevice3":
                        // The token expiry is one hour ahead, in Unix milliseconds.
                        var expiry = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds();
                        Reply(frame, 200, new Dictionary<string, object> { { "player", player }, { "zat", "zat1" }, { "zatExpiryTime", expiry } });
                        break;
                    case "profile://v2/player/getLocal": Reply(frame, 200, new Dictionary<string, object> { { "player", player } }); break;
                }
            }

            public void Reply(JArray frame, int status, object content, int? txNo = null)
            {
                // By default the reply carries the request's txNo so the client can match it; a
                // test may pass another number.
                var header = new JObject { ["txNo"] = txNo ?? (int)frame[1]["txNo"] };
                Send(new JArray(frame[0], header, JObject.FromObject(new { status, desc = "OK", content })).ToString(Formatting.None));
            }

            /// <summary>
            /// Sends the text unchanged, without the three-slot wrapping of Reply.
            /// </summary>
            public void SendRaw(string text) => Send(text);
        }
    }
}
