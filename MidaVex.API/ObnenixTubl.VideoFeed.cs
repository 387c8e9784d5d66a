/*
 * Sends named VideoFeed requests through BrokerManager and hands each response to the callback,
 * decoded as bool or string; a null callback is skipped.
 */
namespace MidaVex.API {
    using MidaVex.Core.Unity.InterfaceBroker;
    public sealed class MILATRAVideoFeed {
        public static void HasPendingReward(MILATRAResultCallback<bool> callback) => BrokerManager.RequestAsync("Tube://VideoFeed.hasPendingReward", response => callback?.HandleResponse(response));
        public static void ShowInApp(MILATRAResultCallback<string> callback) => BrokerManager.RequestAsync("Tube://VideoFeed.showInApp", response => callback?.HandleResponse(response));
    }
}
