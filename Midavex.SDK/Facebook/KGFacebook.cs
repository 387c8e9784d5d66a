using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Midavex.SDK.Facebook
{
    /// <summary>
    /// Facebook 기반 기능을 제공한다.
    /// </summary>
    public sealed class KGFacebook
    {
        private static void _ExecuteGraphRequest(string graphPath, Dictionary<string, string> parameters, KGFacebookHTTPMethod method, Action<KGResult, object> callback)
        {
            object resultData = null;
            /* Wrap for iOS and Android */
            InterfaceBroker.RequestAsync("Zinny://Facebook.executeGraphRequest",
                () => {
                    var param = new Dictionary<string, object>();
                    if (graphPath != null) param.Add("graphPath", graphPath);
                    if (parameters != null) param.Add("parameters", parameters);
                    param.Add("method", method.ToString());
                    return param;
                },
                content => {
                    resultData = content["resultData"];
                },
                result => {
                    callback?.Invoke(result, resultData);
                }
            );
        }
        /// <summary>
        /// Facebook 그래프를 조회한다.
        /// </summary>
        /// <param name="graphPath">조회할 그래프의 경로. nil을 입력하면 "me"의 상태로 조회한다.</param>
        /// <param name="parameters">필드 별 파라미터값을 딕셔너리 형태로 지정한다. nil을 입력하면 기본 값으로 조회한다.</param>
        /// <param name="method">요청 HTTP 메서드. 기본값은 GET이다</param>
        /// <param name="callback">요청에 대한 처리 결과를 인자값으로 하는 콜백 Action 객체. 필수</param>
        public static void ExecuteGraphRequest(string graphPath, Dictionary<string, string> parameters, KGFacebookHTTPMethod method, KGResultWithResultDataCallback callback)
        {
            _ExecuteGraphRequest(graphPath, parameters, method, (x, y) => { callback(x, y); });
        }
        
        
        private static void _ShowGameRequestDialog(List<string> recipients, string message, string objectId, KGFacebookActionType actionType, string data, string title, Action<KGResult, List<string>> callback)
        {
            List<string> facebookIds = null;
            /* Wrap for iOS and Android */
            InterfaceBroker.RequestAsync("Zinny://Facebook.showGameRequestDialog",
                () => {
                    var param = new Dictionary<string, object>();
                    if (recipients != null) param.Add("recipients", recipients);
                    if (message != null) param.Add("message", message);
                    if (objectId != null) param.Add("objectId", objectId);
                    param.Add("actionType", actionType.ToString());
                    if (data != null) param.Add("data", data);
                    if (title != null) param.Add("title", title);
                    return param;
                },
                content => {
                    facebookIds = new List<string>();
                    if(((object[])content["facebookIds"]).Length != 0) {
                        foreach (object val0 in (object[])content["facebookIds"])
                        {
                            facebookIds.Add((string)val0);
                        }
                    }
                    
                },
                result => {
                    callback?.Invoke(result, facebookIds);
                }
            );
        }
        /// <summary>
        /// 지인 도움받기/도와주기 게임 요청창을 출력하며 Facebook 지인에게 게임 요청을 보낸다.
        /// </summary>
        /// <param name="recipients">수신자의 Facebook ID 목록. null일 경우 게임 요청대상자 필터링을 하지 않으므로 이 경우 수신자 ID를 함수 반환 후 수집한다.일반적으로는 게임 요청창에서 필터 테스트가 간편하므로 null을 넘긴다.</param>
        /// <param name="message">전송할 메시지</param>
        /// <param name="objectId">요청과 연관된 Facebook 오픈 그래프 객체의 ID</param>
        /// <param name="actionType">Facebook의 대상에게 수행할 액션. Zinny SDK로 게임 요청하는 경우 반드시 SEND로 지정.</param>
        /// <param name="data">전송할 스트링 데이터</param>
        /// <param name="title">게임 요청창에 표시할 제목</param>
        /// <param name="callback">게임 요청창 결과에 대한 처리 결과를 인자값으로 하는 콜백 Action 객체. 필수</param>
        public static void ShowGameRequestDialog(List<string> recipients, string message, string objectId, KGFacebookActionType actionType, string data, string title, KGResultWithFacebookIdsCallback callback)
        {
            _ShowGameRequestDialog(recipients, message, objectId, actionType, data, title, (x, y) => { callback(x, y); });
        }
    }
}
