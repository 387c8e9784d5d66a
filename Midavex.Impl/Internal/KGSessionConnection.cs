/*
 * Wraps one websocket-sharp connection and routes each incoming frame by its URI. Open stores a
 * single open callback. Whichever of OnOpen, OnError or OnClose fires first takes it under a lock
 * and posts the result to the main thread. Send records a numbered transaction before writing its
 * JSON, so OnMessage can match the reply to it. OnTimeout and ResetTransactions answer unmatched
 * transactions with 2001. Push frames, and for game sessions unmatched replies, go to the listener
 * list on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using Midavex.Base;
using WebSocketSharp;

namespace Midavex.Impl.Internal
{
	public sealed class KGSessionConnection {
		/// <summary>
		/// Push URIs are compared case-insensitively, so frames of either version reach the online
		/// push listeners.
		/// </summary>
		private static readonly string keyOnlinePushMessageUri_v1 = "push://v1/online/onMessage";
		private static readonly string keyOnlinePushMessageUri_v2 = "push://v2/online/onMessage";
		private static bool certificateCallbackAdded;

		public bool isGameSession { get; private set; }
		public bool isAuthorized { get; set; }
		private List<Action<string, Dictionary<string, object>>> onlinePushListenerList;
		private Dictionary<int, NZTransaction> transactions;
		private WebSocket ws;
		private Action<NZResult> openCallback;

		internal KGSessionConnection(bool isGameSession = false) {
			transactions = new Dictionary<int, NZTransaction>();
			onlinePushListenerList = new List<Action<string, Dictionary<string, object>>> ();
			this.isGameSession = isGameSession;
		}

		/// <summary>
		/// Open means a socket exists, websocket-sharp reports it alive and, for game sessions
		/// only, login has succeeded.
		/// </summary>
		public bool IsOpened() {
			if (ws == null)
				return false;

			if (!ws.IsAlive)
				return false;

			if (isGameSession && !isAuthorized)
				return false;

			return true;
		}

		public void Open(string serverAddress, Action<NZResult> callback) {
			KGDebug.Verbose ("KGSessionConnection::Open : " + serverAddress);

			// An already open connection answers 200 at once, without replacing the socket or the
			// stored callback.
			if (IsOpened()) {
				callback(new NZResult(200));
				return;
			}

			if (!certificateCallbackAdded) {
				certificateCallbackAdded = true;
				System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => {
					KGDebug.Verbose("CERT : " + certificate.Subject);
					return sslPolicyErrors == SslPolicyErrors.None;
				};
			}

			if (ws != null) {
				ws.OnOpen -= OnOpen;
				ws.OnMessage -= OnMessage;
				ws.OnError -= OnError;
				ws.OnClose -= OnClose;
				ws.Close ();
			}

			ws = new WebSocket (serverAddress);
			ws.OnOpen += OnOpen;
			ws.OnMessage += OnMessage;
			ws.OnError += OnError;
			ws.OnClose += OnClose;

			// OnOpen, OnError and OnClose run on websocket-sharp threads and each takes and clears
			// this callback under the same lock, so the caller hears at most one open result.
			lock (this) {
				openCallback = callback;
			}

			KGDebug.Verbose ("WebSocket::ConnectAsync : begin");
			if (ws.IsSecure) ws.SslConfiguration.ServerCertificateValidationCallback += (a, b, c, d) => d == SslPolicyErrors.None;
			ws.Log.Level = LogLevel.Trace;
			ws.Log.Output = (a, b) => KGDebug.Verbose(a.Message);
			// This returns at once, and the result arrives later through one of the handlers
			// registered above.
			ws.ConnectAsync ();
		}

		/// <summary>
		/// If the socket closes before it opens, the pending caller gets 1001. After a successful
		/// open the callback is already null, so nothing is reported.
		/// </summary>
		void OnClose(object sender, CloseEventArgs e) {
			KGDebug.Verbose ("WebSocket::OnClose - ");
			lock (this) {
				if (openCallback != null) {
					Action<NZResult> callback = openCallback;
					openCallback = null;
					NZCore.instance.asyncManager.QueueOnMainThread (() => {
						callback (new NZResult(NZResult.NZResultCode.NetworkFailure));
					});
				}
			}
		}

		/// <summary>
		/// Pending transactions are failed first, and clearing ws makes IsOpened return false from
		/// then on.
		/// </summary>
		public void Close() {
			ResetTransactions ();
			if (ws != null) {
                KGDebug.Debug("WebSocket::CloseSession : ");
                ws.Close ();
            }

			ws = null;
		}

		/// <summary>
		/// The dictionary is swapped for a new one before any callback runs, so a later reply or
		/// timeout finds no entry and cannot answer a transaction twice. Each callback then runs on
		/// the main thread with 2001 and null content, and one that throws does not stop the rest.
		/// </summary>
		public void ResetTransactions() {
			Dictionary<int, NZTransaction> oldTransactions = transactions;
			transactions = new Dictionary<int, NZTransaction>();

			foreach (var kv in oldTransactions) {
				NZTransaction transaction = kv.Value;
				transaction.StopTimeoutTimer();
			}

			NZCore.instance.RunOnMainThread(() => {
				foreach (var kv in oldTransactions) {
					NZTransaction transaction = kv.Value;

					Action<NZResult, Dictionary<string, object>> callback = transaction.callback;
					if (callback != null) {
						try {
							callback(new NZResult(NZResult.NZResultCode.ServerTimeout), null);
						} catch(Exception e) {
							KGDebug.Exception(e);
						}
					}
						
					transaction.StopTimeoutTimer();
				}
			});
		}

		void OnOpen(object sender, EventArgs eventArgs) {
			KGDebug.Debug ("KGSessionConnection::OnOpen : " + eventArgs.ToString());

			lock (this) {
				if (openCallback != null) {
					Action<NZResult> callback = openCallback;
					openCallback = null;
					NZCore.instance.asyncManager.QueueOnMainThread (() => {
						callback (new NZResult(200, ""));
					});
				} else {
					KGDebug.Warning("KGSessionConnection::OpenCallback -> null");
				}
			}
		}
			
		/// <summary>
		/// Each frame is a JSON array of uri, header and body. A frame of another shape throws a
		/// cast or index exception, which the outer catch logs and drops.
		/// </summary>
		void OnMessage(object sender, MessageEventArgs e) {
			String message = e.Data;
			KGDebug.Debug ("KGSessionConnection::OnMessage : " + message);
			try {
				List<object> rootList = KGJson.JsonToObject<List<object>>(message);
				string uri =  (string)rootList[0];
				Dictionary<string, object> header = (Dictionary<string, object>)rootList[1];
				Dictionary<string, object> body = (Dictionary<string, object>)rootList[2];

				if (uri.Equals(keyOnlinePushMessageUri_v1, StringComparison.OrdinalIgnoreCase) || uri.Equals(keyOnlinePushMessageUri_v2, StringComparison.OrdinalIgnoreCase)) {
					Action<string, Dictionary<string, object>>[] listeners;
					lock (onlinePushListenerList) {
						listeners = onlinePushListenerList.ToArray();
					}
					foreach (var listener in listeners) {
						
						// Each listener gets its own main-thread job with its own try, so one
						// listener that throws does not stop the others.
						NZCore.instance.RunOnMainThread (() => {
							if (listener != null) {
								try {
									listener (uri, body);
								} catch (Exception e2) {
									KGDebug.Exception (e2);
								}
							}
						});
					}
				} else {
					// Login status and transaction matching run on the main thread, as do the
					// timeout and reset callbacks that also read transactions.
					NZCore.instance.RunOnMainThread(() => {
						if (uri == "session://v2/app/login") {
							if (body.ContainsKey("status")) {
								if (Convert.ToInt32(body["status"]) == 200) {
									isAuthorized = true;
									KGDebug.Debug("PririLixession::Authorized");
								} else {
									KGDebug.Error("PririLixession::Authorization failed : " + body["status"].ToString());
								}
							}
						}

						if (header.ContainsKey ("txNo")) {
							int txNo = Convert.ToInt32 (header ["txNo"]);
							// The transaction number is copied into the body, so a listener that
							// receives an unmatched body can still see it.
							body.Add("txNo",txNo);

							if (transactions.ContainsKey(txNo)) {
								NZTransaction transaction = transactions[txNo];
								if (transaction != null) {
									Action<NZResult, Dictionary<string, object>> callback = transaction.callback;

									// The timer is stopped and the entry removed before the
									// callback runs, so a late OnTimeout finds no entry and does
									// not also answer 2001.
									transaction.StopTimeoutTimer();
									transactions.Remove(txNo);

									if (callback != null) {
										// A reply without both "status" and "desc" removes the
										// transaction without calling back. For example, a body of
										// status 200 and desc "OK" with no "content" yields
										// NZResult(200, "OK") and null contents.
										if (body.ContainsKey ("status") && body.ContainsKey ("desc")) {
											int status = Convert.ToInt32 (body ["status"]);
											string desc = (string)body ["desc"];
										
											Dictionary<string, object>  contents = null;
											if (body.ContainsKey ("content"))
												contents = (Dictionary<string, object>)body ["content"];
										
											try {
												callback (new NZResult (status, desc), contents);
											} catch (Exception e2) {
												KGDebug.Exception (e2);
											}
										}
									}
								}
							} else {
								// A txNo that matches no pending transaction reaches the push
								// listeners only on game sessions. Frames with no txNo are dropped
								// after the login check.
								if (isGameSession) {
									KGDebug.Debug("GameServerMessage : "+uri);
									foreach (var listener in onlinePushListenerList) {
										try {
											listener (uri,body);
										} catch (Exception e3) {
											KGDebug.Exception (e3);
										}
									}
								}
							}
						}
					});
				}
			} catch(Exception e2) {
				KGDebug.Exception (e2);
			}
		}

		/// <summary>
		/// Before the socket opens, an error fails the pending Open with 1001 and the error
		/// message. Later errors are only logged.
		/// </summary>
		void OnError(object sender, ErrorEventArgs errorEventArgs) {
			KGDebug.Error ("KGSessionConnection::OnError : " + errorEventArgs.Message.ToString());

			lock (this) {
				if (openCallback != null) {
					Action<NZResult> callback = openCallback;
					openCallback = null;
					NZCore.instance.asyncManager.QueueOnMainThread (() => {
						callback (new NZResult(NZResult.NZResultCode.NetworkFailure, errorEventArgs.Message.ToString()));
					});
				} 
			}
		}

		public void SendPing() {
			try {
				KGDebug.Debug ("KGSessionConnection::SendPing()");
				bool ret = ws.Ping ();
				KGDebug.Debug ("KGSessionConnection::SendPing() result : " + (ret ? "true": "false"));

			} catch (Exception e) {
				KGDebug.Exception (e);
			}
		}

		/// <summary>
		/// Only requests with a callback are tracked, and a null callback sends without expecting a
		/// reply. The entry is registered before ws.Send so a fast reply can find it. Any
		/// exception, including ws being null before Open, is logged rather than thrown.
		/// </summary>
		public void Send(NZSessionRequest request, Action<NZResult, Dictionary<string, object>> callback) {
			try {
				NZTransaction transaction = new NZTransaction(request, callback);

				if (callback != null) {
					transactions [transaction.transactionNo] = transaction;
					KGDebug.Verbose ("transaction registered : " + transaction.ToString());
					transaction.StartTimeoutTimer (OnTimeout);
				}

				String json = transaction.request.RequestString();
				KGDebug.Debug ("KGSessionConnection::Send(" + json + ")");
				ws.Send (json);
			} catch (Exception e) {
				KGDebug.Exception (e);
			}
		}
			
		/// <summary>
		/// The transaction's timer invokes this. The callback gets 2001 only if the entry is still
		/// present, meaning no reply or reset came first, and the entry is removed either way.
		/// </summary>
		void OnTimeout(NZTransaction transaction) {
			try {
				KGDebug.Error ("KGSessionConnection::OnTimeout(" + transaction.ToString() + ")");

				NZCore.instance.RunOnMainThread (() => {
					int transactionNo = transaction.transactionNo;

					if (transactions.ContainsKey (transactionNo)) {
						Action<NZResult, Dictionary<string, object>> callback = transaction.callback;
						if (callback != null) {
							try {
								callback (new NZResult (2001), null);
							} catch (Exception e) {
								KGDebug.Exception (e);
							}
						}
					}

					transactions.Remove (transactionNo);
				});
			} catch (Exception e) {
				KGDebug.Exception (e);
			}
		}

		/// <summary>
		/// Duplicates are allowed, so a listener added twice is called twice per push, and each
		/// Remove drops only one occurrence.
		/// </summary>
		public void AddOnlinePushListener(Action<string, Dictionary<string, object>> listener) {
			try {
				lock (onlinePushListenerList) {
					onlinePushListenerList.Add(listener);
				}
			} catch (Exception e) {
				KGDebug.Exception (e);
			}
		}

		public void RemoveOnlinePushListener(Action<string, Dictionary<string, object>> listener) {
			try {
				lock (onlinePushListenerList) {
					onlinePushListenerList.Remove(listener);
				}
			} catch (Exception e) {
				KGDebug.Exception (e);
			}
		}
	}
}
