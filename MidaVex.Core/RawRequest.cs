/*
 * Builds an outgoing request as a three-element JSON array of scheme, header and content. The
 * constructor fixes the scheme, content and a transaction number drawn from one random generator
 * shared by all instances. HwndNum may be set afterwards and is added to the header only if it was
 * assigned.
 */
using System.Collections.Generic;

namespace MidaVex.Core {
    internal sealed class RawRequest
    {
        private static readonly string TAG = "RawRequest";
        private static readonly System.Random random = new System.Random();
        /// <summary>
        /// System.Random is not thread-safe, so this lock guards the shared generator when requests
        /// are created on several threads.
        /// </summary>
        private static readonly object _lock = new object();
        
        public string Scheme { get; private set; }
        public int TxNo { get; private set; }
        public Dictionary<string, object> Content { get; private set; }

        private long hwndNum = 0;
        /// <summary>
        /// Tracks whether HwndNum was ever assigned, so an explicit 0 is still sent while an unset
        /// value is left out.
        /// </summary>
        private bool hasHwndNum = false;
        public long HwndNum {
            get { 
                return hwndNum;   
            }
            set {
                this.hasHwndNum = true;
                this.hwndNum = value;
            }
        }

        public RawRequest(string _scheme, Dictionary<string, object> _content)
        {
            lock(_lock) {
                Scheme = _scheme; 
                TxNo = random.Next();
                Content = _content;
            }
        }

        public string BuildForTubeProtocol()
        {
            var header = new Dictionary<string, object> { {"txNo", TxNo} };
            if (this.hasHwndNum) {
                header.Add("hWnd", HwndNum);
            }
            // For example, TxNo 123 with HwndNum set to 5 and null content gives
            // ["scheme",{"txNo":123,"hWnd":5},{}].
            string json = JsonUtil.ObjectToJson(
                new List<object>{
                    Scheme,
                    header,
                    Content == null ? new Dictionary<string, object>() : Content
                }
            );

            GameLog.Verbose(TAG, "BuildForTubeProtocol: " + json);

            return json;
        }

        public override string ToString()
        {
            // HwndNum prints as 0 here even when it was never assigned.
            return string.Format(@"<RawRequest(scheme:{0}, txNo:{1}, hwndNum:{2}, content:{3})>", 
                Scheme, TxNo, HwndNum, JsonUtil.ObjectToJson(Content));
        }

    } // endof class RawRequest
} // endof namespace MidaVex.Core
