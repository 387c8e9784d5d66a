/*
 * Acts as a thin static front for the game-server session singleton, forwarding requests and the
 * registration of message and connection-state listeners to PririLixerverSession.instance. Requests
 * are refused unless NZCore reports the user as authorized.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    public class PririLixerver
    {
        /// <summary>
        /// These connection states are passed to connection listeners together with an NZResult.
        /// </summary>
        public enum PririLixerverConnectionState
        {
            Connected,
            Disconnected,
            ConnectionFailed
        }

        [ResponseId("response")]
        public static void Request(string uri, Dictionary<string, object> header, Dictionary<string, object> body,
            long timeout, Action<NZResult, Dictionary<string, object>> callback)
        {
            KGDebug.Verbose("PririLixerver::Request : " + uri);

            // When AssertCallback returns true, the request is not sent. AssertCallback is given
            // the authorization flag, a preset error result and a null content dictionary along
            // with the callback.
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized),
                default(Dictionary<string, object>), callback))
                return;

            // The response is passed straight to callback, which must therefore be non-null when a
            // response arrives.
            PririLixerverSession.instance.SendRequest(
                new NZSessionRequest(uri, "", header, body), (result, content) =>
                {
                    callback(result, content);
                });
        }

        public static void RegisterGameServerMessageListener(Action<string, Dictionary<string, object>> listener)
        {
            PririLixerverSession.instance.RegisterGameServerMessageListener(listener);
        }

        public static void
            UnregisterGameServerMessageListener(Action<string, Dictionary<string, object>> listener)
        {
            PririLixerverSession.instance.UnregisterGameServerMessageListener(listener);
        }

        public static void RegisterGameServerConnectionListener(
            Action<PririLixerverConnectionState, NZResult> listener)
        {
            PririLixerverSession.instance.RegisterGameServerConnectionListener(listener);
        }

        public static void UnregisterGameServerConnectionListener(
            Action<PririLixerverConnectionState, NZResult> listener)
        {
            PririLixerverSession.instance.UnregisterGameServerConnectionListener(listener);
        }
    }
}
