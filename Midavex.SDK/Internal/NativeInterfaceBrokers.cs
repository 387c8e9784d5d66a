/*
 * The bridge's native sides on the devices. Android calls the static methods of the SDK's Java class through
 * DynamicAndroidJavaClass (reflection over UnityEngine.AndroidJavaClass); iOS calls the native SDK's C functions.
 * Sync requests return the answer; async answers come back by UnitySendMessage("MelvaVioDK", "OnResponse", json).
 */
using System.Runtime.InteropServices;
using Midavex.Base.Unity.Android;

namespace Midavex.SDK.Internal
{
    internal sealed class AndroidInterfaceBroker : IInterfaceBrokerImpl
    {
        private readonly DynamicAndroidJavaClass broker = new DynamicAndroidJavaClass("com.midavex.sdk.unity.KGInterfaceBroker");

        public bool isAsyncSupported { get { return true; } }
        public string protocolVersion { get { return "1"; } }

        public string RequestSync(string request)
        {
            return broker.CallStatic<string>("requestSync", request);
        }

        public void RequestAsync(string request)
        {
            broker.CallStatic("requestAsync", request);
        }
    }

    internal sealed class IOSInterfaceBroker : IInterfaceBrokerImpl
    {
        [DllImport("__Internal")]
        private static extern string KGInterfaceBrokerRequestSync(string request);

        [DllImport("__Internal")]
        private static extern void KGInterfaceBrokerRequestAsync(string request);

        public bool isAsyncSupported { get { return true; } }
        public string protocolVersion { get { return "1"; } }

        public string RequestSync(string request)
        {
            return KGInterfaceBrokerRequestSync(request);
        }

        public void RequestAsync(string request)
        {
            KGInterfaceBrokerRequestAsync(request);
        }
    }
}
