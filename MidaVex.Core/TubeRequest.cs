/*
 * Holds one outgoing request and renders it as a three-element JSON array: scheme, header, body.
 * The header always carries a random transaction number. It carries hWnd only after HwndNum has
 * been assigned.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Core
{
    internal sealed class TubeRequest
    {
        private static readonly string TAG = "TubeRequest";
        public string Scheme { get; private set; }
        public int TxNo { get; private set; }
        public Dictionary<string, object> Content { get; private set; }

        static readonly System.Random random = new System.Random();

        /// <summary>
        /// Random is not thread-safe, so constructors on different threads draw TxNo under this
        /// shared lock.
        /// </summary>
        static readonly object _lock = new object();

        long hwndNum = 0;
        /// <summary>
        /// Set by the HwndNum setter, so assigning 0 still adds the header entry.
        /// </summary>
        bool hasHwndNum = false;

        public long HwndNum
        {
            get
            {
                return hwndNum;
            }
            set
            {
                hasHwndNum = true;
                hwndNum = value;
            }
        }

        public TubeRequest(string _scheme, Dictionary<string, object> _content)
        {
            lock (_lock)
            {
                Scheme = _scheme;
                // Next() yields a non-negative int.
                TxNo = random.Next();
                Content = _content;
            }
        }

        public string BuildForTubeProtocol()
        {
            var header = new Dictionary<string, object>
            {
                { "txNo", TxNo },
            };

            if(hasHwndNum) header.Add("hWnd", HwndNum);

            var request = new List<object>
            {
                Scheme, // requestUri
                header, // request header
                Content ?? new Dictionary<string, object>()  // request body
            };

            var json = JsonUtil.ObjectToJson(request);
            GameLog.Verbose(TAG, $"BuildForTubeProtocol: {json}");
            return json;
        }

        public override string ToString() => $"<TubeRequest(scheme:{Scheme}, txNo:{TxNo}, hwndNum:{HwndNum}, content:{JsonUtil.ObjectToJson(Content)})>";
    }
}
