// The platform's APIs as the stand-in serves them: each API has a tube URI (session socket) and an open-API path
// (HTTP under /service/), and one handler answers both. Answers are {"status", "desc", "content"}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    /// <summary>One call: its header (HTTP headers or the frame's header) and body (JSON body or query).</summary>
    public sealed class ApiCall
    {
        public JsonObject Header { get; }
        public JsonObject Body { get; }

        public ApiCall(JsonObject header, JsonObject body)
        {
            Header = header ?? new JsonObject();
            Body = body ?? new JsonObject();
        }

        public string this[string key] => Body[key]?.ToString();

        /// <summary>The session socket the call came on (one id per connection), or null for an HTTP call.</summary>
        public string Connection { get; set; }

        /// <summary>The app id: "appId" in some APIs, "kgAppId" in others.</summary>
        public string AppId => this["appId"] ?? this["kgAppId"];
    }

    public sealed class ApiReply
    {
        public int Status { get; }
        public string Desc { get; }
        public JsonObject Content { get; }

        public ApiReply(int status, string desc, JsonObject content = null)
        {
            Status = status;
            Desc = desc;
            Content = content ?? new JsonObject();
        }

        public static ApiReply Ok(JsonObject content) => new ApiReply(200, "OK", content);

        public JsonObject ToJson() => new JsonObject { ["status"] = Status, ["desc"] = Desc, ["content"] = Content };
    }

    public sealed class Api
    {
        private sealed class Entry
        {
            public string TubeUri;
            public string Method;
            public string OpenApiPath;
            public Func<ApiCall, ApiReply> Handler;
        }

        private readonly List<Entry> entries = new List<Entry>();
        private readonly bool log;

        public PlatformData Data { get; }

        public Api(PlatformData data, bool log)
        {
            Data = data;
            this.log = log;
        }

        /// <summary>Adds an API; tubeUri or openApiPath may be null when the platform has no such form.</summary>
        public void Add(string tubeUri, string method, string openApiPath, Func<ApiCall, ApiReply> handler)
        {
            lock (entries)
                entries.Add(new Entry { TubeUri = tubeUri, Method = method, OpenApiPath = openApiPath, Handler = handler });
        }

        /// <summary>Adds a tube URI's API ahead of one already added for it: the handler answers null to leave a call to that one.</summary>
        public void AddFirst(string tubeUri, Func<ApiCall, ApiReply> handler)
        {
            lock (entries)
            {
                var next = entries.FirstOrDefault(e => e.TubeUri == tubeUri)?.Handler;
                entries.Insert(0, new Entry { TubeUri = tubeUri, Handler = call => handler(call) ?? next?.Invoke(call) ?? new ApiReply(404, "no such API") });
            }
        }

        /// <summary>The open session sockets by connection id (ApiCall.Connection): sends a frame there.</summary>
        public ConcurrentDictionary<string, Func<JsonArray, Task>> Connections { get; } = new ConcurrentDictionary<string, Func<JsonArray, Task>>();

        public void Map(WebApplication app)
        {
            app.Map("/service/{**path}", ServeHttp);
            app.Map("/session", ServeSession);
        }

        private ApiReply Call(Entry entry, ApiCall call)
        {
            if (entry == null)
                return new ApiReply(404, "no such API");
            try
            {
                return entry.Handler(call);
            }
            catch (Exception e)
            {
                return new ApiReply(500, e.Message);
            }
        }

        private async Task ServeHttp(HttpContext context)
        {
            var path = (string)context.Request.RouteValues["path"];
            Entry entry;
            lock (entries)
                entry = entries.FirstOrDefault(e => e.OpenApiPath == path && string.Equals(e.Method, context.Request.Method, StringComparison.OrdinalIgnoreCase));

            var header = new JsonObject();
            foreach (var pair in context.Request.Headers)
                header[pair.Key] = pair.Value.ToString();
            var body = new JsonObject();
            foreach (var pair in context.Request.Query)
                body[pair.Key] = pair.Value.ToString();
            if (context.Request.ContentLength > 0 || context.Request.Headers.ContainsKey("Transfer-Encoding"))
            {
                var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
                if (JsonNode.Parse(text) is JsonObject json)
                    foreach (var pair in json.ToList())
                    {
                        json.Remove(pair.Key);
                        body[pair.Key] = pair.Value;
                    }
            }

            var reply = Call(entry, new ApiCall(header, body));
            context.Response.StatusCode = reply.Status < 600 ? reply.Status : 200;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(reply.ToJson().ToJsonString());
        }

        // Frames: [tubeUri, {"txNo": n, ...}, body] in, [tubeUri, {"txNo": n}, {"status", "desc", "content"}] out.
        private async Task ServeSession(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            var connection = Guid.NewGuid().ToString("N");
            var sendLock = new SemaphoreSlim(1);
            Func<JsonArray, Task> send = async frame =>
            {
                await sendLock.WaitAsync();
                try
                {
                    await socket.SendAsync(Encoding.UTF8.GetBytes(frame.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                finally
                {
                    sendLock.Release();
                }
            };
            Connections[connection] = send;
            try
            {
                await Serve(socket, connection, send);
            }
            finally
            {
                Connections.TryRemove(connection, out _);
            }
        }

        private async Task Serve(WebSocket socket, string connection, Func<JsonArray, Task> send)
        {
            var buffer = new byte[64 * 1024];
            while (socket.State == WebSocketState.Open)
            {
                var message = new MemoryStream();
                WebSocketReceiveResult received;
                do
                {
                    received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
                        return;
                    }
                    message.Write(buffer, 0, received.Count);
                } while (!received.EndOfMessage);

                var frame = JsonNode.Parse(Encoding.UTF8.GetString(message.ToArray())) as JsonArray;
                var uri = frame?[0]?.ToString();
                var header = frame?[1] as JsonObject ?? new JsonObject();
                Entry entry;
                lock (entries)
                    entry = entries.FirstOrDefault(e => e.TubeUri != null && e.TubeUri == uri);
                var reply = Call(entry, new ApiCall(header, frame?[2]?.DeepClone() as JsonObject) { Connection = connection });
                if (log)
                    Console.WriteLine($"[platform] session {uri} -> {reply.Status}");
                if (!header.ContainsKey("txNo"))
                    continue;
                await send(new JsonArray(uri, new JsonObject { ["txNo"] = header["txNo"].DeepClone() }, reply.ToJson()));
            }
        }
    }
}
