namespace Midavex.Impl {
    using Base;
    using Impl.Internal;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 카카오 세션을 사용하여 카카오게임 서버와 세션 통신을 제공하는 API를 정의합니다.
    /// </summary>
    public sealed class NZSession {
        /// <summary>
        /// 지정하신 URI로 카카오 게임 서버에 세션 요청을 합니다.
        /// </summary>
        /// <param name="uri">http 요청을 보낼 uri</param>
        /// <param name="header">http의 header에 각각의 key, value 값을 설정합니다</param>
        /// <param name="body">http의 body에 각각의 key, value 값을 설정합니다.</param>
        /// <param name="timeOut">요청에 대한 timeout 시간</param>
        /// <param name="callback">서버 요청 후 callback</param>
        [ResponseId("response")]
        public static void Request(string uri, Dictionary<string, object> header, Dictionary<string, object> body, long timeOut, Action<NZResult, Dictionary<string, object>> callback) {
            if(NZCore.instance.AssertCallback<NZResult, Dictionary<string, object>>(!string.IsNullOrEmpty(uri), new NZResult(NZResult.NZResultCode.InvalidParameter, "request is null"), null, callback))
                return;

            var request = new NZSessionRequest(uri, "", header, body);
            NZCore.instance.SendRequest(request, callback);
        }

        /// <summary>
        /// 등록된 리스너와 내부 리스너의 매핑
        /// </summary>
        private static Dictionary<Action<Dictionary<string, object>>, Action<string, Dictionary<string, object>>> listenerPair { get; set; }

        /// <summary>
        /// 게임 등록된 property 에 온라인 푸쉬에 대한 리스너 등록
        /// </summary>
        /// <param name="listener"></param>
        public static void RegisterOnlinePushListener(Action<Dictionary<string, object>> listener) {
            if (listenerPair == null)
                listenerPair = new Dictionary<Action<Dictionary<string, object>>, Action<string, Dictionary<string, object>>>();

            Action<string, Dictionary<string, object>> internalListener = (string uri, Dictionary<string, object> message) => {
                listener(message);
            };
            Action<string, Dictionary<string, object>> previousListener;
            if (listenerPair.TryGetValue(listener, out previousListener))
                NZCore.instance.sessionConnection.RemoveOnlinePushListener(previousListener);
            listenerPair[listener] = internalListener;
            NZCore.instance.sessionConnection.AddOnlinePushListener(internalListener);

        }

        /// <summary>
        /// 게임 등록된 property 에 온라인 푸쉬에 대한 리스너 제거
        /// </summary>
        /// <param name="listener"></param>
        public static void UnregisterOnlinPushListener(Action<Dictionary<string, object>> listener) {
            Action<string, Dictionary<string, object>> interListener;
            if (listenerPair == null || !listenerPair.TryGetValue(listener, out interListener))
                return;
            listenerPair.Remove(listener);
            NZCore.instance.sessionConnection.RemoveOnlinePushListener(interListener);

        }
        
    }

}
