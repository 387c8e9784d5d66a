/*
 * Sends Graph API calls to graph.facebook.com with the shared static access token appended, either
 * as a GET with no body or as a POST with a form-encoded body, and hands the result and decoded
 * contents to the caller unchanged.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl   
{
	internal class KGFacebookRequest   
	{		
        /// <summary>
        /// Shared by every request; set it before calling Request, since each URL reads it at call
        /// time.
        /// </summary>
        public static string accessToken {get;set;}

        public static void Request(string api, Action<NZResult, Dictionary<string, object>> callback)
        {
            Dictionary<string, object> header = new Dictionary<string, object>();
            // api must already carry a query string: "/me?fields=name" becomes
            // ".../me?fields=name&access_token=...".
            NZWWW.Request("https://graph.facebook.com" + api + "&access_token=" + accessToken, NZWWW.NZHttpMethod.Get, header, new Dictionary<string, object>(), false, (NZResult result, Dictionary<string, object> contents) => {
                callback(result, contents);
            });
        }

        public static void Request(string api, Dictionary<string, object> body, Action<NZResult, Dictionary<string, object>> callback)
        {
            Dictionary<string, object> header = new Dictionary<string, object>(){
                {"Content-Type", "application/x-www-form-urlencoded;charset=utf-8"}
            };
            NZWWW.Request("https://graph.facebook.com" + api + "&access_token=" + accessToken, NZWWW.NZHttpMethod.Post, header, body, false, (NZResult result, Dictionary<string, object> contents) => {
                callback(result, contents);
            });
        }
	}
}
