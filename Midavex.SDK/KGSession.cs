/*
 * Runs session operations: login, connect, authorize, logout, unregister, start, resume, pause,
 * generic requests and online push listeners. On platforms other than Android and iOS each call
 * goes to the in-process Midavex.Impl or Midavex.Impl.Unity classes. On Android and iOS it becomes
 * a named request sent through InterfaceBroker. Public wrappers call a private underscore method.
 * In the completion callback they refresh the Facebook access token when isLoggedIn reads true,
 * while Logout and Unregister clear it when isLoggedIn reads false. When the static unityAccount
 * is set, logout and unregister go through Unauthorize instead of the platform call. Push
 * listeners share one locked static list and are served by a single notification handler that is
 * registered once.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl;
using Midavex.Impl.Unity;
using Midavex.SDK.Internal;
using UnityEngine;
using Logger = Midavex.Internal.Logger;

namespace Midavex.SDK
{
    public sealed class KGSession
    {
        /// <summary>
        /// Every registered push listener, in registration order. The list object is also the lock
        /// taken by register, unregister, clear and the notification handler, so all access to it
        /// is serialised.
        /// </summary>
        private static List<Action<Dictionary<string, object>>> listeners = new List<Action<Dictionary<string, object>>>();
        /// <summary>
        /// True while the single broker notification handler is registered. The first
        /// RegisterOnlinePushListener call sets it, and it is cleared only when
        /// UnregisterOnlinePushListener empties the list.
        /// </summary>
        private static bool                                     registered;
        
        /// <summary>
        /// When non-null, Logout and Unregister here and in KGSessionForCustomUI take the
        /// Unauthorize path. ResetUnityAccount and the unregister paths set it back to null.
        /// </summary>
        internal static Midavex.Impl.Unity.IntegratedIDProvider unityAccount { get; set; }

        public static bool isLoggedIn
        {
            get
            {
                // Any platform other than the Android and iPhone players (for example the editor
                // or desktop) reads the state from the in-process implementation. On devices it is
                // a synchronous broker query; the same split recurs throughout this class.
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    return Midavex.Impl.KGSession.isLoggedIn;
                }
                else
                    return InterfaceBroker.RequestGet<bool>("Zinny://Session.isLoggedIn");
            }
        }
        
        public static string      accessToken
        {
            get
            {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    return Midavex.Impl.KGSession.accessToken;
                }
                else
                    return InterfaceBroker.RequestGet<string>("Zinny://Session.getAccessToken");
            }
        }
        
        /// <summary>
        /// Both branches copy the current player's id into crash reporting only on success and only
        /// when a player exists. The off-device branch rebuilds the result from its code and
        /// description. The device branch sends empty contents and ignores the content callback.
        /// </summary>
        private static void _Login(Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    Midavex.Impl.Unity.KGSession.Login(
                        result =>
                        {
                            if (result.isSuccess)
                            {
                                if (KGLocalPlayer.currentPlayer != null)
                                    Midavex.Internal.Services.Crashlytics.playerId = KGLocalPlayer.currentPlayer.playerId;
                            }
                            if (callback != null)
                            {
                                var kgResult = new KGResult(result.code, result.description);
                                callback(kgResult);
                            }
                        });
                    // Without this return the device request would also be sent after the
                    // in-process login.
                    return;
                }

                InterfaceBroker.RequestAsync("Zinny://Session.login",
                    () => new Dictionary<string, object>(),
                    _ => { },
                    result =>
                    {
                        if (result.isSuccess)
                        {
                            if (KGLocalPlayer.currentPlayer != null)
                                Midavex.Internal.Services.Crashlytics.playerId = KGLocalPlayer.currentPlayer.playerId;
                        }
                        if (callback != null)
                        {
                            // Logging happens only when a callback was supplied.
                            KGDebug.Callback("KGSession.Login", "result : " + result.ToString());
                            callback(result);
                        }
                    });
            }
        }

        /// <summary>
        /// Enter and Leave bracket only the start of the asynchronous call, so Leave can be logged
        /// before the login result arrives.
        /// </summary>
        public static void Login(KGResultCallback callback)
        {
            KGDebug.Enter("KGSession.Login");
            
            _Login(x =>
            {
                // This reads isLoggedIn again instead of result.isSuccess, so the token refresh
                // follows the session state after the call.
                if (isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }
                
                if (callback != null)
                    callback(x);
            });
            
            KGDebug.Leave("KGSession.Login");
        }
        
        /// <summary>
        /// On devices the account is sent as idpCode, userId (taken from idpUserId) and
        /// accessToken. The content handler sets the crash player id and then calls resolver to
        /// finish the request. Off device the profile is copied through AsDictionary into an Impl
        /// profile. The callback is invoked without a null check, so callers must pass one.
        /// </summary>
        private static void _Authorize(KGIdpProfile account, Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    Midavex.Impl.KGSession.Authorize(new Midavex.Impl.KGIdpProfile(account.AsDictionary()), result =>
                    {
                        callback(new KGResult(result));
                    });
                    return;
                }

                InterfaceBroker.Request("Zinny://Session.authorize",
                    () => new Dictionary<string, object>
                    {
                        {
                            "account", new Dictionary<string, object>
                            {
                                {"idpCode", account.idpCode},
                                {"userId", account.idpUserId},
                                {"accessToken", account.idpAccessToken},
                            }
                        }
                    },
                    (contents, resolver) =>
                    {
                        if (KGLocalPlayer.currentPlayer != null)
                            Midavex.Internal.Services.Crashlytics.playerId = KGLocalPlayer.currentPlayer.playerId;
                        resolver();
                    }, callback);
            }
        }

        private static void Authorize(KGIdpProfile account, Action<KGResult> callback)
        {
            // Refreshes the Facebook token after authorizing when the session is logged in, then
            // forwards the result unchanged.
            _Authorize(account, x =>
            {
                if (isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }
                callback(x);
            });
        }
        
        /// <summary>
        /// Broker only, with no platform branch; the whole account dictionary goes under the key
        /// account, and the future comes from RequestAsync.
        /// </summary>
        private static KGFuture<KGResult> _ConnectWithAccount(KGIdpProfile account, Action<KGResult> callback)
        {
            using (new Logger())
            {
                return InterfaceBroker.RequestAsync("Zinny://Session.connectWithAccount",
                    () => new Dictionary<string, object>
                    {
                        {"account", account.AsDictionary()}
                    }, callback);
            }
        }
        
        private static void ConnectWithAccount(KGIdpProfile account, Action<KGResult> callback)
        {
            _ConnectWithAccount(account, x =>
            {
                if (isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }
                callback(x);
            });
        }

        /// <summary>
        /// Off device, a fresh future is returned at once and produced in the completion callback,
        /// after the caller's callback has run. On devices the broker's own future is returned.
        /// </summary>
        private static KGFuture<KGResult> _Connect(Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    var future = new KGFuture<KGResult>();
                    Midavex.Impl.Unity.KGSession.Connect(
                        result =>
                        {
                            if (result.isSuccess)
                            {
                                if (isLoggedIn)
                                {
                                    KGFacebookProfile.RefreshFacebookAccessToken();
                                }
                            }
                            // The Impl result is converted into an SDK KGResult once, and the same
                            // instance goes to both the callback and the future.
                            var kgResult = new KGResult(result);
                            callback(kgResult);
                            future.Produce(kgResult);
                        });
                    return future;
                }
                return InterfaceBroker.RequestAsync("Zinny://Session.connect", () => new Dictionary<string, object>(), callback);
            }
        }

        /// <summary>
        /// Refreshes the Facebook token if logged in after connecting, and forwards the result only
        /// when a callback was given.
        /// </summary>
        public static void Connect(KGResultCallback callback)
        { 
            KGDebug.Enter("KGSession.Connect");
            
            _Connect(x =>
            {
                if (isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }
                if (callback != null)
                    callback(x);
            });
            
            KGDebug.Leave("KGSession.Connect");
        }
        
        /// <summary>
        /// Off device the Impl result is converted to a KGResult, passed to the callback and
        /// produced on the returned future. On devices the broker request carries empty contents.
        /// </summary>
        private static KGFuture<KGResult> _Unauthorize(Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    var future = new KGFuture<KGResult>();
                    Midavex.Impl.KGSession.Unauthorize(result =>
                    {
                        if (callback != null)
                        {
                            var kgResult = new KGResult(result);
                            callback(kgResult);
                            future.Produce(kgResult);
                        }
                    });
                    return future;
                }
               
                return InterfaceBroker.RequestAsync("Zinny://Session.unauthorize", () => new Dictionary<string, object>(), callback);
            }
        }
        
        /// <summary>
        /// Internal entry used by the unityAccount branches of logout and unregister in this class
        /// and in KGSessionForCustomUI. It adds no token handling of its own.
        /// </summary>
        internal static void Unauthorize(KGResultCallback callback)
        {
            _Unauthorize(x =>
            {
                callback(x);
            });
        }

        /// <summary>
        /// Checked in this order: an existing unityAccount first, then off-device Impl logout, then
        /// the broker request.
        /// </summary>
        private static KGFuture<KGResult> _Logout(Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (unityAccount != null)
                {
                    var future = new KGFuture<KGResult>();
                    // The account is reset before Unauthorize is sent. That logs it out, nulls the
                    // field and deletes the KG_LastIdpCode preference, so a second Logout call
                    // skips this branch.
                    ResetUnityAccount();
                    Unauthorize(result =>
                    {
                        // In this branch the future is produced before the callback runs; the
                        // off-device branch below does the reverse.
                        future.Produce(result);
                        callback(result);
                    });
                    return future;
                }
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    var future = new KGFuture<KGResult>();
                    Midavex.Impl.Unity.KGSession.Logout(result =>
                    {
                        if (callback != null)
                        {
                            var kgResult = new KGResult(result);
                            callback(kgResult);
                            future.Produce(kgResult);
                        }
                    });
                    return future;
                }

                return InterfaceBroker.RequestAsync("Zinny://Session.logout", () => new Dictionary<string, object>(), callback);
            }
        }

        /// <summary>
        /// The Facebook token is cleared only if the session reports logged out once the result
        /// arrives.
        /// </summary>
        public static void Logout(KGResultCallback callback)
        {
            _Logout(x =>
            {
                if (!isLoggedIn)
                {
                    KGFacebookProfile.ClearFacebookAccessToken();
                }
                if (callback != null)
                    callback(x);
            });
        }

        /// <summary>
        /// With a unityAccount, Unauthorize runs first. Only inside its callback is the account
        /// unregistered, with its outcome ignored, and the field nulled. The Unauthorize result is
        /// what the caller receives.
        /// </summary>
        private static KGFuture<KGResult> _Unregister(Action<KGResult> callback)
        {
            using (new Logger())
            {
                if (unityAccount != null)
                {
                    var future = new KGFuture<KGResult>();
                    Unauthorize(result =>
                    {
                        unityAccount.Unregister(_ =>
                        {
                        });
                        unityAccount = null;
                        callback(result);
                        future.Produce(result);
                    });
                    return future;
                }
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    var future = new KGFuture<KGResult>();
                    Midavex.Impl.Unity.KGSession.Unregister(result =>
                    {
                        if (callback != null)
                        {
                            var kgResult = new KGResult(result);
                            callback(kgResult);
                            future.Produce(kgResult);
                        }
                    });
                    return future;
                }

                return InterfaceBroker.RequestAsync("Zinny://Session.unregister", () => new Dictionary<string, object>(), callback);
            }
        }
        
        public static void Unregister(KGResultCallback callback)
        {
            _Unregister(x =>
            {
                if (!isLoggedIn)
                {
                    KGFacebookProfile.ClearFacebookAccessToken();
                }
                if (callback != null)
                    callback(x);
            });
        }

        /// <summary>
        /// Calling this when no account is set only logs a warning and returns. Otherwise the
        /// account's logout runs with its result ignored, the field is nulled and the
        /// KG_LastIdpCode preference is deleted.
        /// </summary>
        internal static void ResetUnityAccount()
        {
            if (unityAccount == null)
            {
                KGDebug.Warning("KGSession::ResetUnityAccount : account already null");
                return;
            }
            KGDebug.Verbose("KGSession::ResetUnityAccount");
            unityAccount.Logout(_ => {});
            unityAccount = null;
            PlayerPrefs.DeleteKey("KG_LastIdpCode");
        }

        /// <summary>
        /// On devices the content callback stores the returned dictionary in the local contents.
        /// The result callback then reads it, which relies on the content callback running before
        /// the result callback. Off device, isAuth comes from the implementation; on devices the
        /// second argument is isLoggedIn read when the result arrives.
        /// </summary>
        private static void _Start(Action<KGResult, bool> callback)
        {
            Dictionary<string, object> contents = null;
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.Unity.KGSession.Start(
                    (result, isAuth) =>
                    {
                        if (callback != null)
                        {
                            callback(new KGResult(result), isAuth);
                        }
                            
                    });
            }
            else
                InterfaceBroker.RequestAsync("Zinny://Session.start",
                () => null,
                contentDic =>
                {
                    contents = contentDic;
                },
                result =>
                {
                    if (result.isSuccess)
                    {
                        // Test mode needs the isTestMode key to be present and to unbox to true.
                        // It raises the log level to Debug and marks the crash-reporting player as
                        // a test player.
                        if (contents != null && contents.ContainsKey("isTestMode") && (bool) contents["isTestMode"])
                        {
                            KGDebug.logLevel = KGDebug.LogLevel.Debug;
                            KGDebug.Debug("MidaVex.SDK - testmode enabled");
                            
                            Midavex.Internal.Services.Crashlytics.isTestPlayer = true;
                        }
                        
                        // Runs only after a successful start, before the player id is recorded.
                        KGLog.UpdateExceptionLogPerc();
                        
                        // The crash player id is set only when the session is logged in and a
                        // current player exists.
                        if (isLoggedIn && KGLocalPlayer.currentPlayer != null)
                        {
                            if (KGLocalPlayer.currentPlayer != null)
                                Midavex.Internal.Services.Crashlytics.playerId = KGLocalPlayer.currentPlayer.playerId;
                        }
                    }
                    if (callback != null)
                    {
                        KGDebug.Callback("KGSession.Start", "result : " + result.ToString());
                        callback(result, isLoggedIn);
                    }
                });
        }
        
        /// <summary>
        /// The SDK object is created before the start request, so it exists by the time any start
        /// callback runs.
        /// </summary>
        public static void Start(KGResultWithIsAuthorized callback)
        {
            KGDebug.Enter("KGSession.Start");

            KGApplication.CreateSdkObject();
            
            _Start((x, y) =>
            {
                if (isLoggedIn)
                {
                    KGFacebookProfile.RefreshFacebookAccessToken();
                }
                
                if (callback != null)
                    callback(x, y);
            });

            KGDebug.Leave("KGSession.Start");
        }
        
        private static void _Resume(Action<KGResult> callback)
        {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.KGSession.Resume(result =>
                {
                    if (callback != null)
                    {
                        callback(new KGResult(result));
                    }
                });
            }
            else
                InterfaceBroker.RequestAsync("Zinny://Session.resume",
                    () => new Dictionary<string, object>(),
                    content =>
                    {},
                    result =>
                    {
                        if (callback != null)
                            callback(result);
                    });
        }

        /// <summary>
        /// If no KGApplication object is found in the scene, Success with an empty description is
        /// reported and nothing is resumed. That branch calls the callback without a null check.
        /// </summary>
        public static void Resume(KGResultCallback callback)
        {
            if (UnityEngine.Object.FindObjectOfType<KGApplication>() == null)
            {
                callback(new KGResult(KGResultCode.Success, ""));
            }
            else
            {
                _Resume(x =>
                {
                    if (isLoggedIn)
                    {
                        KGFacebookProfile.RefreshFacebookAccessToken();
                    }
                    
                    if (callback != null)
                        callback(x);
                });
            }
        }
        
        /// <summary>
        /// Broker only: the overload that takes an account sends it under the key account and
        /// passes the callback straight to RequestAsync.
        /// </summary>
        private static void _Resume(KGIdpProfile account, Action<KGResult> callback)
        {
            InterfaceBroker.RequestAsync("Zinny://Session.resume",
                () => new Dictionary<string, object>
                {
                    {"account", account.AsDictionary() }
                }, callback);
        }

        private static void Resume(KGIdpProfile account, Action<KGResult> callback)
        {
            _Resume(account, callback);
        }
        
        /// <summary>
        /// Off device, pausing is synchronous and Success with an empty description is reported at
        /// once. On devices the request carries null contents.
        /// </summary>
        private static void _Pause(Action<KGResult> callback)
        {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.KGSession.Pause();
                callback(KGResult.Success(""));
            }
            else
                InterfaceBroker.RequestAsync("Zinny://Session.pause", () => null, callback);
        }

        /// <summary>
        /// The outcome of _Pause is discarded and any exception it throws is caught. The caller
        /// always receives Success with the description success, through a direct call that needs a
        /// non-null callback.
        /// </summary>
        public static void Pause(KGResultCallback callback)
        {
            try
            {
                _Pause(_ => { });
            }
            catch (Exception)
            {
                
            }

            callback(new KGResult(KGResultCode.Success, "success"));
        }

        /// <summary>
        /// The listener is always added, and a delegate added twice is invoked twice per message.
        /// Only the call that finds registered false goes on to register the broker handler; later
        /// calls return inside the lock.
        /// </summary>
        public static void RegisterOnlinePushListener(Action<Dictionary<string, object>> listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
                if (registered)
                    return;
                registered = true;    
            }
                
            InterfaceBroker.RegisterNotiHandler("Noti://Session.notifyOnlinePushMessage",
                (code, description, contents) =>
                {
                    // The message is cast from contents["message"]. Every listener is then called
                    // with the same dictionary while the list lock is held.
                    var message = (Dictionary<string, object>) contents["message"];
                    KGLockGuard.Lock(listeners, () =>
                    {
                        foreach (var e in listeners)
                        {
                            e(message);
                        }
                    });
                });
            
        }

        /// <summary>
        /// List.Remove drops only the first matching delegate. The broker handler is unregistered
        /// only once the list becomes empty, and registered is reset at the same time so a later
        /// registration re-adds the handler.
        /// </summary>
        public static void UnregisterOnlinePushListener(Action<Dictionary<string, object>> listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
                if (listeners.Count > 0)
                    return;
                registered = false;
            }
            InterfaceBroker.UnregisterNotiHandler("Noti://Session.notifyOnlinePushMessage");
        }

        /// <summary>
        /// Empties the list but leaves registered and the broker handler unchanged. A later
        /// RegisterOnlinePushListener therefore only adds to the list, and the existing handler
        /// serves it.
        /// </summary>
        internal static void UnregisterOnlinePushListeners()
        {
            KGDebug.Verbose("KGSession::UnregisterOnlinePushListeners");
            KGLockGuard.Lock(listeners, () => { listeners.Clear(); });
        }
        
        /// <summary>
        /// Always uses the broker. The content handler takes the response dictionary from
        /// contents["response"] and passes it to resolver, which completes the request for the
        /// two-argument callback.
        /// </summary>
        private static void _Request(string uri, Dictionary<string, object> header, Dictionary<string, object> body, long timeout, Action<KGResult, Dictionary<string, object>> callback)
        {
            using (new Logger())
            {
                InterfaceBroker.Request("Zinny://Session.request",
                    () => new Dictionary<string, object>
                    {
                        {"uri", uri},
                        {"header", header},
                        {"body", body},
                        {"timeout", timeout}
                    },
                    (contents, resolver) =>
                    {
                        resolver((Dictionary<string, object>) contents["response"]);
                    }, callback);
            }
        }
        
        public static void Request(string uri, Dictionary<string, object> headerDic, Dictionary<string, object> bodyDic, long timeout, Action<KGResult, Dictionary<string, object>> callback)
        {
            _Request(uri, headerDic, bodyDic, timeout, callback);
        }
    }
}
