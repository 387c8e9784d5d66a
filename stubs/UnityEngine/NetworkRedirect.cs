// Stand-in for the outside hosts that Unity's web requests would reach on the internet (e.g. the public Firebase
// package downloads): a request whose address starts with a redirected prefix is sent to the address set for it,
// a server on this machine. Without a redirect the address is used as it is.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    public static class StandInNetwork
    {
        static readonly Dictionary<string, string> redirects = new Dictionary<string, string>();

        /// <summary>Sends requests for addresses starting with <paramref name="prefix"/> to <paramref name="to"/> + the rest; null removes it.</summary>
        public static void Redirect(string prefix, string to)
        {
            lock (redirects)
            {
                if (to == null) redirects.Remove(prefix);
                else redirects[prefix] = to;
            }
        }

        internal static string Resolve(string url)
        {
            lock (redirects)
            {
                var match = redirects.Keys.Where(p => url.StartsWith(p, StringComparison.OrdinalIgnoreCase)).OrderByDescending(p => p.Length).FirstOrDefault();
                return match == null ? url : redirects[match] + url.Substring(match.Length);
            }
        }
    }
}
