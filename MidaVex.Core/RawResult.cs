using System;
using System.Collections.Generic;

namespace MidaVex.Core {
    
    internal sealed class RawResult
    {
        private static readonly string TAG = "RawResult";

        public string RawString { get; private set; }
        public string RequestUri { get; private set; }
        public Dictionary<string, object> Header { get; private set; }
        public int TxNo { get; private set; }
        public ResponseBody Body { get; private set; }

        public bool IsNotiMessage {
            get { 
                // Results built by CreateFromException have an empty RequestUri, so they are never
                // treated as notifications.
                return this.RequestUri.StartsWith("Noti://");
            }
        }

        public class ResponseBody {
            private static readonly string keyCode = "code";
            private static readonly string keyMessage = "message";
            private static readonly string keyContent = "content";
            private static readonly string keyResult = "result";
            
            public int Code { get; internal set; }
            public string Message { get; internal set; }
            public Dictionary<string, object> Content { get; internal set; }
            public object ResultValue { get; internal set; }
            public object RawResult => ResultValue;

            public T GetResult<T>()
            {
                return TubeResult.ResponseBody.ConvertResult<T>(ResultValue);
            }

            public ResponseBody()
            {
            }
            public ResponseBody(Dictionary<string, object> dictionary)
            {
                object value; // try get
                // A missing code becomes 0, not Success (200), so callers should not read 0 as
                // success.
                if (dictionary.TryGetValue(keyCode, out value)) {
                    this.Code = Convert.ToInt32(value);
                } else {
                    this.Code = 0;
                }
                if (dictionary.TryGetValue(keyMessage, out value)) {
                    this.Message = Convert.ToString(value);
                } else {
                    this.Message = string.Empty;
                }
                // A missing or null content becomes an empty dictionary, but a value of any other
                // type makes the cast throw, which CreateFromJson catches.
                if (dictionary.TryGetValue(keyContent, out value) && value != null) {
                    this.Content = (Dictionary<string, object>) value;
                } else {
                    this.Content = new Dictionary<string, object>();
                }
                // TryGetValue sets value to null when "result" is absent, so ResultValue is then
                // null.
                this.Content.TryGetValue(keyResult, out value);
                this.ResultValue = value;
            }
        }
        
        public class ApiResultCode {
            public static int Success { get { return 200; } }
            public static int ClientException { get { return 4001; } }
            public static int Failure { get { return 9999; } }
        }

        public static RawResult CreateFromJson(string json) {
            GameLog.Verbose(TAG, "CreateFromTubeProtocol: " + json);
            try {
                var rootList = JsonUtil.JsonToObject<List<object>>(json);
                
                var type = new RawResult() {
                     RawString = json,
                     // [0]
                     RequestUri = (string) rootList[0],
                     // [1]
                     Header = (Dictionary<string, object>) rootList[1], 
                     TxNo = Convert.ToInt32(((Dictionary<string, object>) rootList[1])["txNo"]),
                     // [2]
                     Body = new ResponseBody((Dictionary<string, object>)rootList[2])                    
                };

                return type;
            } catch(Exception e) {
                GameLog.Exception(e);
                return CreateFromException(json, e);
            }
        }

        public static RawResult CreateFromException(string json, Exception e) {
            GameLog.Verbose(TAG, "CreateFromException: " + json);
            // The parameterless ResponseBody is used here, so Message, Content and ResultValue
            // stay null, and TxNo keeps its default of 0.
            var  type = new RawResult() { 
                    RawString = json,
                    RequestUri = string.Empty, 
                    Header = new Dictionary<string, object>(),
                    Body = new ResponseBody() {
                        Code = ApiResultCode.ClientException                       
                    }
                };
            return type;
        }

        public override string ToString() {
            return "<RawResult(rawString:" + this.RawString + ")>";
        }

    } // endof class RawResult
} // endof namespace MidaVex.Core
