/*
 * Holds one platform request as an API descriptor plus header and body dictionaries, which only
 * the nested Builder fills. Each Builder wraps a single request, and Build returns that same
 * object, so calls made on the builder after Build still change the request.
 */
using System.Collections.Generic;

namespace MidaVex.Editor.Core.Server
{
    /// <summary>A request to the platform: the API, a header and a body.</summary>
    internal class ServerRequest
    {
        public ServerApiInfo ApiInfo { get; private set; }
        public Dictionary<string, object> Header { get; private set; } = new Dictionary<string, object>();
        public Dictionary<string, object> Body { get; private set; } = new Dictionary<string, object>();

        public class Builder
        {
            private readonly ServerRequest request = new ServerRequest();

            public Builder SetServerApiInfo(ServerApiInfo apiInfo)
            {
                request.ApiInfo = apiInfo;
                return this;
            }

            public Builder AddHeader(Dictionary<string, object> header)
            {
                // Merge copies entries into the request's own dictionary, so later edits to the
                // passed dictionary do not reach the request. A repeated key overwrites the
                // earlier value: AddHeader(h) followed by AddHeader("Content-Type", x) keeps x.
                Merge(request.Header, header);
                return this;
            }

            public Builder AddHeader(string key, object value)
            {
                request.Header[key] = value;
                return this;
            }

            public Builder AddBody(Dictionary<string, object> body)
            {
                Merge(request.Body, body);
                return this;
            }

            public Builder AddBody(string key, object value)
            {
                request.Body[key] = value;
                return this;
            }

            public ServerRequest Build() => request;

            private static void Merge(Dictionary<string, object> target, Dictionary<string, object> source)
            {
                if (source == null)
                    return;
                foreach (var pair in source)
                    target[pair.Key] = pair.Value;
            }
        }

        public override string ToString() => $"<ServerRequest({ApiInfo}, header:{Header.Count} keys, body:{Body.Count} keys)>";
    }
}
