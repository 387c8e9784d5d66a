/*
 * Parses a response in the same three-element array format into URI, header, transaction number
 * and a ResponseBody, and offers typed access to the body's result value. Any parse failure is
 * logged and turned into a result whose body code is ApiResultCode.ClientException. That result
 * has an empty URI and header and TxNo 0, so callers always receive an object.
 */
using System.Collections.Generic;

namespace MidaVex.Core
{
    internal sealed class TubeResult
    {
        private static readonly string TAG = "TubeResult";
        public string RawString { get; private set; }

        public string RequestUri { get; private set; }

        public Dictionary<string, object> Header { get; private set; }

        public int TxNo { get; private set; }

        public ResponseBody Body { get; private set; }

        public bool IsNotiMessage
        {
            // A plain prefix check. Results built from an exception have an empty URI, so they are
            // never notifications.
            get { return RequestUri.StartsWith("Noti://"); }
        }

        public static TubeResult CreateFromJson(string json)
        {
            GameLog.Verbose(TAG, $"CreateFromTubeProtocol: {json}");
            try
            {
                var decodedJson = JsonUtil.JsonToObject<List<object>>(json);
                // Expects a string at index 0, a dictionary with "txNo" at index 1 and a
                // dictionary at index 2, relying on JsonUtil's converter for those types. A short
                // array, a wrong type, a missing txNo or a null parse result throws and is handled
                // by the catch below. txNo arrives as a long and is narrowed with Convert.ToInt32.
                TubeResult tubeResult = new TubeResult
                {
                    RawString = json,
                    RequestUri = (string)decodedJson[0],
                    Header = (Dictionary<string, object>)decodedJson[1],
                    TxNo = System.Convert.ToInt32(((Dictionary<string, object>)decodedJson[1])["txNo"]),
                    Body = new ResponseBody((Dictionary<string, object>)decodedJson[2])
                };

                return tubeResult;
            }
            catch (System.Exception e)
            {
                GameLog.Exception(e);
                return CreateFromException(json, e);
            }
        }

        public static TubeResult CreateFromException(string json, System.Exception e)
        {
            GameLog.Verbose(TAG, $"CreateFromException: {json}");
            TubeResult tubeResult = new TubeResult
            {
                RawString = json,
                RequestUri = string.Empty,
                Header = new Dictionary<string, object>(),
                Body = new ResponseBody
                {
                    Code = ApiResultCode.ClientException
                }
            };

            return tubeResult;
        }

        public override string ToString() => $"<TubeResult(rawString:{RawString})>";

        public class ResponseBody
        {
            static readonly string keyCode = "code";
            static readonly string keyMessage = "message";
            static readonly string keyContent = "content";
            static readonly string keyResult = "result";

            public int Code { get; internal set; }

            public string Message { get; internal set; }

            public Dictionary<string, object> Content { get; internal set; }

            public object RawResult { get; private set; }

            public ResponseBody()
            {
            }

            /// <summary>
            /// Missing keys get neutral values: code 0, an empty message and empty content.
            /// RawResult stays null unless content has a "result" entry. A content value that is
            /// JSON null becomes an empty dictionary, while a non-object value fails the cast with
            /// InvalidCastException.
            /// </summary>
            public ResponseBody(Dictionary<string, object> dictionary)
            {
                if (dictionary.TryGetValue(keyCode, out var codeObj))
                {
                    Code = System.Convert.ToInt32(codeObj);
                }
                else
                {
                    Code = 0;
                }

                if (dictionary.TryGetValue(keyMessage, out var messageObj))
                {
                    Message = System.Convert.ToString(messageObj);
                }
                else
                {
                    Message = string.Empty;
                }

                if (dictionary.TryGetValue(keyContent, out var contentObj))
                {
                    Content = (Dictionary<string, object>)contentObj ?? new Dictionary<string, object>();
                    
                    if (Content.TryGetValue(keyResult, out var rawResult))
                    {
                        RawResult = rawResult;
                    }
                }
                else
                {
                    Content = new Dictionary<string, object>();
                }
            }

            public T GetResult<T>()
            {
                return ConvertResult<T>(RawResult);
            }

            /// <summary>
            /// Enum text is parsed ignoring case, strings and numbers go through Convert, and
            /// anything else must already have the requested type. Example: RawResult 7L read as
            /// int gives 7. A null RawResult read as an enum becomes the text "", which Enum.Parse
            /// rejects with ArgumentException, so the default is returned. Other exception types
            /// propagate.
            /// </summary>
            internal static T ConvertResult<T>(object RawResult)
            {
                try
                {
                    T result;
                    if (typeof(T).IsEnum) result = (T)System.Enum.Parse(typeof(T), System.Convert.ToString(RawResult), true);
                    else if (typeof(T) == typeof(string)) result = (T)(object)System.Convert.ToString(RawResult);
                    else if (typeof(T) == typeof(long)) result = (T)(object)System.Convert.ToInt64(RawResult);
                    else if (typeof(T) == typeof(int)) result = (T)(object)System.Convert.ToInt32(RawResult);
                    else if (typeof(T) == typeof(float)) result = (T)(object)System.Convert.ToSingle(RawResult);
                    else if (typeof(T) == typeof(double)) result = (T)(object)System.Convert.ToDouble(RawResult);
                    else result = (T)RawResult;
                    return result;
                }
                catch (System.Exception e) when (e is System.InvalidCastException || e is System.ArgumentException || e is System.FormatException || e is System.OverflowException)
                {
                    GameLog.Exception(e);
                    return default(T);
                }
            }
        }
        /// <summary>
        /// Codes are read-only static properties. ClientException marks a response that could not
        /// be parsed on this side.
        /// </summary>
        public class ApiResultCode
        {
            public static int Success { get => 200; }

            public static int ClientException { get => 4001; }

            public static int Failure { get => 9999; }
        }
    }
}
