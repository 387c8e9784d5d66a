/*
 * Keeps one shared session to the game server. Connect turns the app id, app secret, player id and
 * access token into a login request, appends its encoded string to the server address as the
 * prereq query parameter and opens a new NZSessionConnection. The open result goes first to the
 * caller and then to the single connection listener. SendRequest and the push-listener methods
 * use that same session field without a null check, so Connect must run first.
 * Disconnect closes the session, clears the field and reports Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Midavex.Base;

namespace Midavex.Impl.Internal
{
    internal class PririLixerverSession
    {
        /// <summary>
        /// Created on the first read of instance and reused by every later call.
        /// </summary>
        private static PririLixerverSession _instance = null;

        /// <summary>
        /// Holds one listener only; registering another replaces it.
        /// </summary>
        private Action<PririLixerver.PririLixerverConnectionState, NZResult> connectionListener { get; set; }
        internal NZSessionConnection session { get; private set; }
        /// <summary>
        /// Always false as written, so SendRequest answers every request with code 4001 and an
        /// empty dictionary and sends nothing.
        /// </summary>
        public static bool isEnabled { 
            get
            {
                return false;
            } 
        }
        public static PririLixerverSession instance
        {
            get
            {
                if(_instance == null)
                    _instance = new PririLixerverSession();

                return _instance;
            }
        }

        public void Connect(Action<NZResult> callback)
        {
            string gameServerUrl = NZInfodesk.currentInfodesk.gameServerAddr;

            // A missing server address throws instead of reaching the callback.
            if (string.IsNullOrEmpty(gameServerUrl))
            {
                throw new InvalidOperationException("InfodeskAppOption::gameServerAddr is null or empty.");
            }

            KGDebug.Verbose("PririLixerver::Connect : " + gameServerUrl);
            
            string requestUri = "session://v2/app/login";
            string params1 = "";
            Dictionary<string, object> params2 = new Dictionary<string, object> {
                {"appId",KGSession.configuration.appId},
                {"appSecret",KGSession.configuration.appSecret},
                {"playerId",KGLocalPlayer.currentPlayer.playerId},
                {"zat",KGSession.accessToken},
            };

            NZSessionRequest sessionRequest = new NZSessionRequest(requestUri, params1, params2);
            sessionRequest.transactionNo = 12345678;
            string prereqString = sessionRequest.EncodedRequestString();

            // Each Connect builds a fresh connection and overwrites the field; a connection
            // already stored there is closed first.
            if (this.session != null)
                this.session.Close();
            this.session = new NZSessionConnection(true);

            this.session.Open(gameServerUrl + "?prereq=" + prereqString, 

                (x) => {
                    // The caller hears first; the listener then gets Connected on success or Error
                    // on any failure, with the same result object.
                    callback(x);

                    if(this.connectionListener != null)
                    {
                        this.connectionListener(x.isSuccess? PririLixerver.PririLixerverConnectionState.Connected : PririLixerver.PririLixerverConnectionState.ConnectionFailed, x);
                    }
                }
            );
        }

        public void Disconnect()
        {
            KGDebug.Verbose("PririLixerver::Close");

            // With no session this does nothing and notifies no one; otherwise the listener gets
            // Disconnected with code 200.
            if(this.session != null)
            {
                this.session.Close();
                this.session = null;
                if(this.connectionListener != null)
                    this.connectionListener(PririLixerver.PririLixerverConnectionState.Disconnected, new NZResult(200, ""));
            }
        }

        public void SendRequest(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback)
        {
            // Milliseconds, used by the 5*1000 timeout below: if the start is tick 1000, a check
            // at tick 6000 gives 5000, which is not below 5000, so the callback gets 2001.
            int startTick = Environment.TickCount;

            KGDebug.Verbose("PririLixerver::Request : " + request.RequestString());

            if(isEnabled == false)
            {
                callback(new NZResult(NZResult.NZResultCode.ClientException, "GameServer not enabled"), new Dictionary<string, object>());
                return;
            }

            // When the core is not authorized the request is dropped and the callback never runs.
            if(NZCore.instance.isAuthorized==true)
            {
                NZCore.instance.asyncManager.RunAsync(()=>{
                    // An open connection sends at once; otherwise next polls on the main thread
                    // until the connection opens or five seconds pass.
                    if(this.session.IsOpened())
                    {
                        this.session.Send(request, callback);
                    }
                    else if(isEnabled)
                    {
                        // wait handler arrive

                        Action next = null;
                        // next re-queues itself while the connection stays closed, so it runs once
                        // per main-thread dispatch; it refers to itself through the captured
                        // variable, which is why it was declared as null first.
                        next = ()=>{
                            if(Environment.TickCount - startTick >= 5*1000)
                            {
                                callback(new NZResult(NZResult.NZResultCode.ServerTimeout, "GameServer::Timeout"), new Dictionary<string, object>());
                                return;
                            }

                            if(!this.session.IsOpened())
                                NZCore.instance.RunOnMainThread(next);
                            else
                                this.session.Send(request, callback);
                        };

                        NZCore.instance.RunOnMainThread(next);
                    }
                });
            }
        }

        public void RegisterGameServerMessageListener(Action<string, Dictionary<string, object>> listener)
        {
            KGDebug.Verbose("PririLixerverSession::RegisterGameServerMessageListener");
            this.session.AddOnlinePushListener(listener);
        }

        public void UnregisterGameServerMessageListener(Action<string, Dictionary<string, object>> listener)
        {
            KGDebug.Verbose("PririLixerverSession::UnregisterGameServerMessageListener");
            this.session.RemoveOnlinePushListener(listener);
        }

        public void RegisterGameServerConnectionListener(Action<PririLixerver.PririLixerverConnectionState, NZResult> listener)
        {
            KGDebug.Verbose("PririLixerverSession::RegisterGameServerConnectionListener");
            this.connectionListener = listener;
        }

        public void UnregisterGameServerConnectionListener(Action<PririLixerver.PririLixerverConnectionState, NZResult> listener)
        {
            KGDebug.Verbose("PririLixerverSession::UnregisterGameServerConnectionListener");
            // Clears the stored listener only when the given delegate equals it; any other
            // delegate leaves it in place.
            if(this.connectionListener == listener)
                this.connectionListener = null;
        }

        public void SendPing()
        {
            // Runs through the async manager and skips the ping when there is no open connection.
            NZCore.instance.asyncManager.RunAsync(()=>{
                KGDebug.Verbose("PririLixerverSession::SendPing");

                NZSessionConnection current = this.session;
                if(current != null && current.IsOpened())
                    current.SendPing();
            });
        }
    }

}
