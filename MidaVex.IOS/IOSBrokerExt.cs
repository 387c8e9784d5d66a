/*
 * Passes a request string to a native function linked into the app and returns its string reply.
 */
using System.Runtime.InteropServices;

namespace MidaVex.IOS
{
    internal sealed class IOSBrokerExt
    {
        /// <summary>
        /// "__Internal" resolves the symbol from the app's own statically linked code.
        /// </summary>
        [DllImport("__Internal")]
        private static extern string MILATRAInterfaceBrokerRequest(string request);
        public static string Request(string input) => MILATRAInterfaceBrokerRequest(input);
    }
}
