/*
 * Drives NZWWW.Request against the local HTTP listener of ImplTestHost. Each test installs a
 * handler that claims only its own path, records what arrived and replies. The callback results
 * are then awaited by running frames through ImplTestHost.Frames. The tests cover headers and JSON
 * bodies, form-encoded bodies, GET without a body, an error status whose body is still parsed, the
 * raw-text callback form and a failed connection.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Midavex.Impl.Common;
using Xunit;

namespace Midavex.Impl.Tests
{
    public class NZWWWTests
    {
        public NZWWWTests() { ImplTestHost.Init(); }

        [Fact]
        public void Request_SendsHeadersAndJsonBody_AndAnswersOnTheMainThread()
        {
            HttpListenerRequest seen = null;
            string body = null;
            // Returning false for other paths lets requests meant for other tests fall through.
            // The handler keeps the request object and its body for the asserts made after the
            // reply.
            ImplTestHost.Http.Handler = context =>
            {
                if (context.Request.Url.AbsolutePath != "/service/test") return false;
                seen = context.Request;
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                HttpServer.Reply(context, 200, new { ok = true, count = 3 });
                return true;
            };
            NZResult result = null;
            Dictionary<string, object> contents = null;
            NZWWW.Request(ImplTestHost.Http.Url + "service/test", NZWWW.NZHttpMethod.Post,
                new Dictionary<string, object> { { "appId", "app1" }, { "seq", 5 } }, new Dictionary<string, object> { { "x", 1 } }, false,
                (r, c) => { result = r; contents = c; });

            // First wait only until the server has the request. Then sleep without running frames,
            // which gives an off-frame callback time to set result before the null check.
            Assert.True(ImplTestHost.Frames(() => seen != null));
            System.Threading.Thread.Sleep(100);
            Assert.Null(result);                       // delivered by a frame, not by the HTTP thread
            Assert.True(ImplTestHost.Frames(() => result != null));
            Assert.Equal(200, result.code);
            Assert.Equal(true, contents["ok"]);
            Assert.Equal(3, contents["count"]);
            // Header values are given as objects and reach the wire as text, so the integer 5
            // arrives as "5".
            Assert.Equal("app1", seen.Headers["appId"]);
            Assert.Equal("5", seen.Headers["seq"]);
            Assert.StartsWith("application/json", seen.ContentType);
            // No Content-Type header was given, so the body dictionary is sent as compact JSON.
            Assert.Equal("{\"x\":1}", body);
        }

        [Fact]
        public void Request_ReadsTheBodyOfAnErrorStatus_FormBodies_AndGetWithoutBody()
        {
            var seen = new List<(string method, string type, string body)>();
            ImplTestHost.Http.Handler = context =>
            {
                if (context.Request.Url.AbsolutePath != "/service/denied") return false;
                seen.Add((context.Request.HttpMethod, context.Request.ContentType, new StreamReader(context.Request.InputStream).ReadToEnd()));
                HttpServer.Reply(context, 401, new { code = 401, msg = "bad zat" });
                return true;
            };
            var results = new List<(NZResult, Dictionary<string, object>)>();
            var url = ImplTestHost.Http.Url + "service/denied";
            // Giving a form Content-Type header switches the body to URL-encoding, and "b c" is
            // sent with its space as %20, as asserted below.
            NZWWW.Request(url, NZWWW.NZHttpMethod.Post, new Dictionary<string, object> { { "Content-Type", "application/x-www-form-urlencoded;charset=utf-8" } },
                new Dictionary<string, object> { { "a", "b c" }, { "n", 2 } }, false, (r, c) => results.Add((r, c)));
            Assert.True(ImplTestHost.Frames(() => results.Count == 1));
            // For a GET the body dictionary is not sent, so the server records an empty body.
            NZWWW.Request(url, NZWWW.NZHttpMethod.Get, null, new Dictionary<string, object> { { "ignored", 1 } }, false, (r, c) => results.Add((r, c)));
            Assert.True(ImplTestHost.Frames(() => results.Count == 2));
            string raw = null;
            int rawCode = 0;
            // This call passes a Dictionary<string, string> of headers and a (code, text)
            // callback, which receives the status code and the unparsed response body.
            NZWWW.Request(url, NZWWW.NZHttpMethod.Post, new Dictionary<string, string>(), null, false, (code, text) => { rawCode = code; raw = text; });
            Assert.True(ImplTestHost.Frames(() => raw != null));

            // The 401 status becomes the result code, and the JSON of the error body is still
            // parsed into the contents.
            Assert.Equal(401, results[0].Item1.code);
            Assert.Equal("bad zat", results[0].Item2["msg"]);
            Assert.Equal("a=b%20c&n=2", seen[0].body);
            Assert.StartsWith("application/x-www-form-urlencoded", seen[0].type);
            Assert.Equal(("GET", ""), (seen[1].method, seen[1].body));
            Assert.Equal(401, rawCode);
            Assert.Contains("bad zat", raw);
        }

        [Fact]
        public void Request_ToAClosedPort_Answers1001()
        {
            NZResult result = null;
            // FreePort gives a port nothing listens on, so the connection fails, and the request
            // reports code 1001 for that.
            NZWWW.Request($"http://127.0.0.1:{ImplTestHost.FreePort()}/x", NZWWW.NZHttpMethod.Get, null, null, false, (r, c) => result = r);
            Assert.True(ImplTestHost.Frames(() => result != null));
            Assert.Equal(1001, result.code);
        }
    }
}
