/*
 * Exposes SNS sharing, invitation and badge features as callback-based calls. Each public method
 * adapts its delegate type to an Action and hands it to a private partner. That partner answers
 * with a NotSupported KGResult unless running on Android or iOS; otherwise it calls
 * InterfaceBroker.RequestAsync with a request address and parameters. For loaders that return
 * data, a content handler fills a local variable captured by the closure, and the final result
 * handler passes that variable to the caller alongside the KGResult. A separate single-slot
 * listener lets screenshot events be raised into one registered Action.
 */
using System;
using System.Collections.Generic;

using Midavex.Internal;

namespace Midavex.SDK
{
	public sealed class KGSNSShare
	{
		static private void
		_ShareScreenShot(Action<KGResult> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && 
			    UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				// On this path the callback is invoked synchronously, before the method returns,
				// unlike the broker path below.
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."));
				return;
			}
			Internal.InterfaceBroker.RequestAsync("Zinny://SNSShare.shareScreenShot", () => new Dictionary<string, object>
			{
			}, (result) =>
			{
				// A null callback is tolerated here, on the broker completion path.
				if (callback != null) callback(result);
			});
		}
		
		public static void
		ShareScreenShot(KGResultCallback callback)
		{
			// Wraps the KGResultCallback in a lambda so it can be passed where an Action<KGResult>
			// is expected.
			_ShareScreenShot(
				(x) =>
				{
					callback(x);
				}
			);
		}

        /// <summary>
        /// A single fixed key means the dictionary holds at most one listener, so registering again
        /// replaces the previous one.
        /// </summary>
        private static readonly string keyScreenShotEventListener = "screenShotEventListener";
        static private Dictionary<string, object> eventListener = new Dictionary<string, object>();
        static public void RegisterEventListener(Action<KGSNSShareEvent> listener)
        {
            // Locks on the dictionary itself while writing, so concurrent registrations do not
            // interleave.
            lock (eventListener)
            {
                eventListener[keyScreenShotEventListener] = listener;
            }
        }

        static internal void CallScreenShotEventListener(KGSNSShareEvent eventId)
        {
            UnityEngine.Debug.Log("ScreenShot Event!!");
            object listenerObj;
            // With no listener registered, the event is dropped after the log line.
            if (!eventListener.TryGetValue(keyScreenShotEventListener, out listenerObj)) return;
            // The stored object is cast back to the Action type it was registered as; registering
            // null stores null, hence the check below.
            Action<KGSNSShareEvent> listener = (Action<KGSNSShareEvent>)listenerObj;
            if (listener != null) listener(eventId);
        }

		static private void
		_ShareContentsLink(string code, Action<KGResult> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && 
				UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."));
				return;
			}
			Internal.InterfaceBroker.RequestAsync("Zinny://SNSShare.shareContentsLink", () => new Dictionary<string, object>
			{
				{"code", code}
			}, (result) =>
			{
				if (callback != null) callback(result);
			});
		}

		// code : string
		// callback : Action<KGResult>
		public static void
		ShareContentsLink(string code, KGResultCallback callback)
		{
			_ShareContentsLink(code,
				(x) =>
				{
					callback(x);
				}
			);
		}

		static private void
		_LoadShareRewardInfo(string code, Action<KGResult, bool> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && 
				UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
				return;
			}
			// The default false is what the caller receives if the content handler never runs
			// before the result handler.
			bool isReward = false;
			Internal.InterfaceBroker.RequestAsync("Zinny://SNSShare.loadShareRewardInfo", () => new Dictionary<string, object>
			{
				{"code", code}
			}, (content) => 
			{
				// Convert.ToBoolean turns the stored object into a bool, so a boxed true or the
				// string "True" both yield true.
				isReward = Convert.ToBoolean(content["isReward"]);
			}, (result) =>
			{
				if (callback != null) callback(result, isReward);
			});
		}

		// code : string
		// callback : Action<KGResult, bool>
		// -bool : isReward
		public static void
		LoadShareRewardInfo(string code, KGResultWitIsRewardCallback callback)
		{
			_LoadShareRewardInfo(code, 
				(x, y) =>
				{
					callback(x, y);
				}
			);
		}

		static private void
		_ShowInvitationView(Action<KGResult> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android &&
			    UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				// Same NotSupported code as the share methods, only the message wording differs.
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
				return;
			}
			Internal.InterfaceBroker.RequestAsync("Zinny://SNSShare.showInvitationView", () => new Dictionary<string, object>
			{
			}, (result) =>
			{
				if (callback != null) callback(result);
			});
		}
		
		public static void
		ShowInvitationView(KGResultCallback callback)
		{
			_ShowInvitationView(
				(x) =>
				{
					callback(x);
				}
			);
		}

		static private void
		_ShowInvitationRewardView(Action<KGResult> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && 
				UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
				return;
			}
			Internal.InterfaceBroker.RequestAsync("Zinny://SNSShare.showInvitationRewardView", () => new Dictionary<string, object>
			{
			}, (result) =>
			{
				if (callback != null) callback(result);
			});
		}
		
		public static void 
		ShowInvitationRewardView(KGResultCallback callback)
		{
			_ShowInvitationRewardView(
				(x) =>
				{
					callback(x);
				}
			);
		}

		static private void
		_ShowNewInvitationRewardView(Action<KGResult> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && 
				UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported on this platform."));
				return;
			}
			Internal.InterfaceBroker.RequestAsync("Zinny://SNSShare.showNewInvitationRewardView", () => new Dictionary<string, object>
			{
			}, (result) =>
			{
				if (callback != null) callback(result);
			});
		}
		
		public static void 
		ShowNewInvitationRewardView(KGResultCallback callback)
		{
			_ShowNewInvitationRewardView(
				(x) =>
				{
					callback(x);
				}
			);
		}

		static private void
		_LoadBadgeInfo(Action<KGResult, bool> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && 
				UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), false);
				return;
			}
			// Captured by both handlers: the content handler sets it, and the result handler reads
			// it, so it stays false if no content arrives.
			bool hasNewBadge = false;
			Internal.InterfaceBroker.RequestAsync("Zinny://SNSShare.loadBadgeInfo", () => new Dictionary<string, object>
			{
			}, (content) => 
			{
				hasNewBadge = Convert.ToBoolean(content["hasNewBadge"]);
			}, (result) =>
			{
				if (callback != null) callback(result, hasNewBadge);
			});
		}

		// callback : Action<KGResult, bool>
		// -bool : hasNewBadge
		public static void
		LoadBadgeInfo(KGResultWitNewBadgeCallback callback)
		{
			_LoadBadgeInfo(
				(x, y) =>
				{
					callback(x, y);
				}
			);
		}

		static private void
		_LoadJoinerCount(Action<KGResult, KGJoinerCount> callback)
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && 
				UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				callback(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor/Webgl."), null);
				return;
			}
			// Stays null unless the content handler finds a non-empty joinerCount dictionary.
			KGJoinerCount joinerCount = null;
			Internal.InterfaceBroker.RequestAsync("Zinny://SNSShare.loadJoinerCount", () => new Dictionary<string, object>
			{
			}, (content) => 
			{
				// A null or empty joinerCount dictionary is reported as a null KGJoinerCount
				// rather than an object with no fields; e.g. {} yields null, while a dictionary
				// with entries builds a KGJoinerCount from them.
				object joinerCountObj = (Dictionary<string, object>)content["joinerCount"];
				if(joinerCountObj == null || ((Dictionary<string, object>)joinerCountObj).Count == 0)
					joinerCount = null;
				else
					joinerCount = new KGJoinerCount((Dictionary<string, object>)joinerCountObj);
			}, (result) =>
			{
				if (callback != null) callback(result, joinerCount);
			});
		}

		// callback : Action<KGResult, KGJoinerCount>
		public static void
		LoadJoinerCount(KGResultWitJoinerCallback callback)
		{
			_LoadJoinerCount(
				(x, y) =>
				{
					callback(x, y);
				}
			);
		}

        
	} // KGSNSShare
} // Midavex.SDK
