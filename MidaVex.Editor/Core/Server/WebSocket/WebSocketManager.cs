/*
 * Keeps at most one current session socket and matches its answers to waiting callers. SendAsync
 * connects on demand, takes the next transaction number, parks a TaskCompletionSource in pending,
 * sends the frame and waits. OnMessage, FailPending or the timeout then removes the entry, and
 * whichever removes it first decides the outcome. Initialize must run first so that SessionUrl and
 * the close action are set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MidaVex.Core;
using MidaVex.Editor.Core.Util;
using WebSocketSharp;
using SessionSocket = WebSocketSharp.WebSocket;

namespace MidaVex.Editor.Core.Server.WebSocket
{
    /// <summary>
    /// The session socket to the platform. A request frame is <c>[tubeUri, {"txNo": n, ...header}, body]</c>; its answer
    /// <c>[tubeUri, {"txNo": n}, {"status", "desc", "content"}]</c> is matched by txNo, or times out after SessionTimeout
    /// seconds (ServerTimeout). When the socket closes without Close(), the pending requests fail and the close action runs.
    /// </summary>
    internal class WebSocketManager : LazySingleton<WebSocketManager>
    {
        private static readonly string TAG = typeof(WebSocketManager).Name;

        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by transaction number, an entry exists only while a caller waits; TryRemove lets
        /// only one path hand out each result.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<SdkResult<ServerResponse>>> pending =
            new ConcurrentDictionary<int, TaskCompletionSource<SdkResult<ServerResponse>>>();
        private SessionSocket socket;
        private Action onSessionClose;
        /// <summary>
        /// SendAsync and Send share this counter. Interlocked.Increment keeps the numbers unique
        /// across threads; the first number is 1, and past int.MaxValue the counter wraps to
        /// negative values.
        /// </summary>
        private int lastTxNo;

        public string SessionUrl { get; set; }
        /// <summary>
        /// Counted in seconds and read on each SendAsync; 30 makes a request end with ServerTimeout
        /// when no answer has come 30 s after sending.
        /// </summary>
        public long SessionTimeout { get; set; } = 30L;
        public bool IsConnected => socket?.ReadyState == WebSocketState.Open;
        public bool IsReconnect { get; set; }
        public bool IsExplictClose { get; private set; }

        public void Initialize(EditorConfiguration configuration, Action onSessionClose)
        {
            SessionUrl = configuration.ServerInformation.SessionUrl;
            this.onSessionClose = onSessionClose;
        }

        /// <summary>Connects the session socket when the session is in use and not connected yet.</summary>
        public SdkResult<Nothing> RequestSessionConnect()
        {
            lock (_lock)
            {
                // While the session is off this reports success, and SendFrame then finds no
                // socket, so SendAsync ends with ConnectionFailed.
                if (!ServerManager.Instance.UseSession || IsConnected)
                    return SdkResult<Nothing>.MakeSuccessResult();

                GameLog.Debug(TAG, $"RequestSessionConnect - {SessionUrl}");
                try
                {
                    var newSocket = new SessionSocket(SessionUrl);
                    newSocket.OnMessage += (sender, e) => OnMessage(e.Data);
                    // The handler captures newSocket, so OnClose can tell a close of this socket
                    // apart from a close of a socket that has since been replaced.
                    newSocket.OnClose += (sender, e) => OnClose(newSocket);
                    newSocket.Connect();
                    // Connect blocks. If the socket does not open, socket keeps its old value, so
                    // any close event from the new socket is ignored by OnClose.
                    if (newSocket.ReadyState != WebSocketState.Open)
                        return new SdkResult<Nothing>(ResultCode.ConnectionFailed, $"Cannot connect to {SessionUrl}");
                    socket = newSocket;
                    IsExplictClose = false;
                    return SdkResult<Nothing>.MakeSuccessResult();
                }
                catch (Exception e)
                {
                    GameLog.Exception(e);
                    return new SdkResult<Nothing>(ResultCode.ConnectionFailed, e.Message);
                }
            }
        }

        public async Task<SdkResult<ServerResponse>> SendAsync(ServerRequest request)
        {
            var connectResult = RequestSessionConnect();
            if (!connectResult.IsSuccess)
                return connectResult.ConvertType<ServerResponse>();

            var txNo = Interlocked.Increment(ref lastTxNo);
            // RunContinuationsAsynchronously keeps the awaiting code off the socket thread that
            // calls TrySetResult in OnMessage.
            var completion = new TaskCompletionSource<SdkResult<ServerResponse>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The entry is registered before the frame goes out, so an answer that arrives at once
            // still finds it.
            pending[txNo] = completion;
            if (!SendFrame(request, txNo))
            {
                pending.TryRemove(txNo, out _);
                return new SdkResult<ServerResponse>(ResultCode.ConnectionFailed, "The session is closed");
            }

            var timeout = Task.Delay(TimeSpan.FromSeconds(SessionTimeout));
            // After a timeout the entry is removed, so a late answer finds nothing in OnMessage
            // and is dropped.
            if (await Task.WhenAny(completion.Task, timeout) == completion.Task)
                return completion.Task.Result;

            pending.TryRemove(txNo, out _);
            return new SdkResult<ServerResponse>(ResultCode.ServerTimeout, $"No answer in {SessionTimeout} s: {request.ApiInfo.TubeUri}");
        }

        /// <summary>Sends a frame whose answer nobody waits for.</summary>
        public void Send(ServerRequest request)
        {
            if (RequestSessionConnect().IsSuccess)
                SendFrame(request, Interlocked.Increment(ref lastTxNo));
        }

        public void Close()
        {
            IsExplictClose = true;
            // socket is cleared before the close, so the OnClose that follows returns early, and
            // the pending requests are failed here instead.
            var current = socket;
            socket = null;
            current?.Close();
            FailPending("The session was closed");
        }

        private bool SendFrame(ServerRequest request, int txNo)
        {
            // The header is copied so that txNo is added without changing the request; a txNo
            // already in the header is overwritten.
            var header = new Dictionary<string, object>(request.Header) { ["txNo"] = txNo };
            var frame = JsonUtil.ObjectToJson(new List<object> { request.ApiInfo.TubeUri, header, request.Body });
            GameLog.Verbose(TAG, $"Send - {frame}");
            try
            {
                socket?.Send(frame);
                return socket != null;
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                return false;
            }
        }

        private void OnMessage(string data)
        {
            GameLog.Verbose(TAG, $"OnMessage - {data}");
            var frame = JsonUtil.JsonToObject<List<object>>(data);
            // A frame is dropped if it has fewer than three elements or its header is not a
            // dictionary with txNo. A body that is not an object becomes an empty answer with code
            // 200.
            if (frame == null || frame.Count < 3 || !(frame[1] is Dictionary<string, object> header)
                || !header.TryGetValue("txNo", out var txNoValue))
                return;
            if (pending.TryRemove(Convert.ToInt32(txNoValue), out var completion))
            {
                var response = new ServerResponse(ResultCode.Success, frame[2] as Dictionary<string, object>);
                completion.TrySetResult(new SdkResult<ServerResponse>(response.Code, response.Message, response));
            }
        }

        private void OnClose(SessionSocket closed)
        {
            GameLog.Debug(TAG, $"OnClose - explicit: {IsExplictClose}");
            // A close from a socket that is no longer current is ignored, for example after
            // Close() or a reconnect.
            if (socket != closed)
                return;
            socket = null;
            FailPending("The session was closed");
            if (!IsExplictClose)
                onSessionClose?.Invoke();
        }

        private void FailPending(string message)
        {
            foreach (var txNo in pending.Keys)
            {
                if (pending.TryRemove(txNo, out var completion))
                    completion.TrySetResult(new SdkResult<ServerResponse>(ResultCode.ConnectionFailed, message));
            }
        }
    }
}
