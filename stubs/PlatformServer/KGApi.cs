// The older generation's (Midavex.Impl) form of the platform's APIs: each API has a session-socket URI (auth://...,
// profile://..., presence://..., on the shared /session socket, answered {status, desc, content}) and an open-API path
// served here under /kg/service/ (the older openApiUrl is <server>/kg): the app's credentials and, once logged in,
// playerId and zat come as HTTP headers, the body is JSON, and the answer is the content itself with the HTTP status as
// the result code (200, 401, 406, 461, 463, ...). One handler answers both forms; Value reads a key from the body or,
// failing that, from the headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PlatformServer
{
    public sealed class KGApi
    {
        static readonly ConditionalWeakTable<Api, KGApi> all = new ConditionalWeakTable<Api, KGApi>();

        readonly Api api;
        readonly Dictionary<string, Func<ApiCall, ApiReply>> paths = new Dictionary<string, Func<ApiCall, ApiReply>>();
        bool mapped;

        KGApi(Api api)
        {
            this.api = api;
        }

        /// <summary>The older generation's APIs of that server.</summary>
        public static KGApi Of(Api api) => all.GetValue(api, a => new KGApi(a));

        /// <summary>Adds an API; tubeUri or openApiPath (under /kg/service/) may be null when it has no such form.</summary>
        public void Add(string tubeUri, string openApiPath, Func<ApiCall, ApiReply> handler)
        {
            if (tubeUri != null)
                api.Add(tubeUri, null, null, handler);
            if (openApiPath != null)
                lock (paths)
                    paths[openApiPath.TrimStart('/')] = handler;
        }

        /// <summary>Serves the open-API paths (once per server).</summary>
        public void Map(WebApplication app)
        {
            if (mapped)
                return;
            mapped = true;
            app.MapPost("/kg/service/{**path}", Serve);
        }

        /// <summary>The value of a key of the body or, failing that, of a header (HTTP calls carry credentials there).</summary>
        public static string Value(ApiCall call, string key) =>
            call[key] ?? call.Header.FirstOrDefault(h => string.Equals(h.Key, key, StringComparison.OrdinalIgnoreCase)).Value?.ToString();

        async Task Serve(HttpContext context)
        {
            var path = (string)context.Request.RouteValues["path"];
            Func<ApiCall, ApiReply> handler;
            lock (paths)
                paths.TryGetValue(path, out handler);

            var header = new JsonObject();
            foreach (var pair in context.Request.Headers)
                header[pair.Key] = pair.Value.ToString();
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();

            ApiReply reply;
            try
            {
                reply = handler == null ? new ApiReply(404, "no such API: " + path) : handler(new ApiCall(header, body));
            }
            catch (Exception e)
            {
                reply = new ApiReply(500, e.Message);
            }
            var content = reply.Content;
            if (reply.Status != 200 && !content.ContainsKey("message"))
                content["message"] = reply.Desc;
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(content.ToJsonString());
        }
    }
}
