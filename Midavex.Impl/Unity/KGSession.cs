using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Unity
{
	/// <summary>
	/// The session's Unity side on the desktop and in the Editor: the start notices (KGApplication.StartUI) and the
	/// platform's screens for IdP choice, account linking, logout and unregistering, each forwarding to Midavex.Impl.KGSession.
	/// The screens are prefabs loaded from Resources ("KGLoginUI", "KGConnectUI", "KGLogoutUI", "KGUnregisterUI"), their
	/// buttons under "Layer". A screen closed with Cancel answers 9001 (UserCanceled).
	/// </summary>
	public static class KGSession
	{
		public static KGConfiguration configuration
		{
			get { return Impl.KGSession.configuration; }
		}

		/// <summary>
		/// Shows the notices (and an update prompt) of the infodesk before auto-login, and again when a refresh brings new ones;
		/// at start, when the infodesk asks for an age check, the COPPA popup follows the notices once, and a player under the age ends the start with 7203 (UnderAgePlayer).
		/// </summary>
		public static void Start(Action<NZResult, bool> callback)
		{
			bool ageCheckDue = true;
			Impl.KGSession.SetNoticeCallback((notices, updateStatus, marketUrl, next) => ShowNotices(notices, updateStatus, () =>
			{
				int limitAge = NZInfodesk.currentInfodesk.userAgeCheck;
				if (limitAge > 0 && ageCheckDue) KGCoppa.ShowCoppaPopup(limitAge, coppaResult => { ageCheckDue = false; if (coppaResult.isSuccess) next(); else callback(coppaResult, false); });
				else next();
			}));
			Impl.KGSession.SetRefreshInfodeskListener((notices, updateStatus, marketUrl, next) => ShowNotices(notices, updateStatus, next));
			Impl.KGSession.Start(callback);
		}

		static void ShowNotices(List<NZInfodesk.NZInfodeskNotice> notices, NZInfodesk.NZInfodeskAppUpdateStatus updateStatus, Action next)
		{
			if ((notices == null || notices.Count == 0) && updateStatus == NZInfodesk.NZInfodeskAppUpdateStatus.NoNeedToUpdate)
			{
				next();
				return;
			}
			var startUI = new GameObject("MidaVex_StartUI").AddComponent<KGApplication.StartUI>();
			startUI.callback = next;
		}

		/// <summary>The IdP choice screen: guest logs in with the device, Obnenix and Facebook through their login flows.</summary>
		public static void Login(Action<NZResult> callback)
		{
			KGAsyncManager.instance.QueueOnMainThread(() =>
			{
				var ui = Show<KGLoginUI>("KGLoginUI");
				Transform layer = ui.transform.Find("Layer");
				layer.Find("GuestButton").GetComponent<Button>().onClick.AddListener(ui.OnLoginGuest);
				layer.Find("ObnenixButton").GetComponent<Button>().onClick.AddListener(ui.OnLoginObnenix);
				layer.Find("FacebookButton").GetComponent<Button>().onClick.AddListener(ui.OnLoginFacebook);
				layer.Find("GoogleButton").GetComponent<Button>().onClick.AddListener(ui.OnLoginGoogle);
				layer.Find("CancelButton").GetComponent<Button>().onClick.AddListener(ui.OnCancel);
				ui.callback = (loginUI, confirm, idpCode) =>
				{
					loginUI.Close();
					if (!confirm) callback(new NZResult(NZResult.NZResultCode.UserCanceled));
					else if (idpCode == KGIdpCode.Guest) Impl.KGSession.DeviceLogin(callback);
					else if (idpCode == KGIdpCode.Obnenix) KGObnenixLoginUI.LoginObnenixByExternalBrowser(false, callback);
					else if (idpCode == KGIdpCode.Facebook) KGFacebookLogin.LoginFacebook(false, callback);
					else callback(new NZResult(NZResult.NZResultCode.NotSupported, "not supported idpCode"));
				};
			});
		}

		public static void Login(KGIdpProfile idpAccount, Action<NZResult> callback)
		{
			Impl.KGSession.Login(idpAccount, callback);
		}

		/// <summary>The account linking screen for a guest: Obnenix or Facebook.</summary>
		public static void Connect(Action<NZResult> callback)
		{
			if (!NZCore.instance.isAuthorized)
			{
				callback(new NZResult(NZResult.NZResultCode.NotAuthorized));
				return;
			}
			KGAsyncManager.instance.QueueOnMainThread(() =>
			{
				var ui = Show<KGConnectUI>("KGConnectUI");
				Transform layer = ui.transform.Find("Layer");
				layer.Find("ObnenixButton").GetComponent<Button>().onClick.AddListener(ui.OnConnectObnenix);
				layer.Find("FacebookButton").GetComponent<Button>().onClick.AddListener(ui.OnConnectFacebook);
				layer.Find("CancelButton").GetComponent<Button>().onClick.AddListener(ui.OnCancel);
				ui.callback = (connectUI, confirm, idpCode) =>
				{
					connectUI.Close();
					if (confirm) KGSessionForCustomUI.Connect(idpCode, callback);
					else callback(new NZResult(NZResult.NZResultCode.UserCanceled));
				};
			});
		}

		public static void Connect(KGIdpProfile idpAccount, Action<NZResult> callback)
		{
			Impl.KGSession.Connect(idpAccount, callback);
		}

		/// <summary>The logout screen, showing the account's IdP.</summary>
		public static void Logout(Action<NZResult> callback)
		{
			KGAsyncManager.instance.QueueOnMainThread(() =>
			{
				var ui = Show<KGLogoutUI>("KGLogoutUI");
				Transform layer = ui.transform.Find("Layer");
				ui.googleObject = layer.Find("Google").gameObject;
				ui.obnenixObject = layer.Find("Obnenix").gameObject;
				ui.facebookObject = layer.Find("Facebook").gameObject;
				ui.guestObject = layer.Find("Guest").gameObject;
				if (NZCore.instance.account != null) ui.SetIdpCode(NZCore.instance.account.idpCode);
				layer.Find("LogoutButton").GetComponent<Button>().onClick.AddListener(ui.OnLogout);
				layer.Find("CancelButton").GetComponent<Button>().onClick.AddListener(ui.OnCancel);
				ui.callback = (logoutUI, confirm) =>
				{
					logoutUI.Close();
					if (confirm) Impl.KGSession.Logout(callback);
					else callback(new NZResult(NZResult.NZResultCode.UserCanceled));
				};
			});
		}

		/// <summary>The unregister screen, showing the account's IdP.</summary>
		public static void Unregister(Action<NZResult> callback)
		{
			KGAsyncManager.instance.QueueOnMainThread(() =>
			{
				var ui = Show<KGUnregisterUI>("KGUnregisterUI");
				Transform layer = ui.transform.Find("Layer");
				ui.googleObject = layer.Find("Google").gameObject;
				ui.obnenixObject = layer.Find("Obnenix").gameObject;
				ui.facebookObject = layer.Find("Facebook").gameObject;
				ui.guestObject = layer.Find("Guest").gameObject;
				if (NZCore.instance.account != null) ui.SetIdpCode(NZCore.instance.account.idpCode);
				layer.Find("UnregisterButton").GetComponent<Button>().onClick.AddListener(ui.OnUnregister);
				layer.Find("CancelButton").GetComponent<Button>().onClick.AddListener(ui.OnCancel);
				ui.callback = (unregisterUI, confirm) =>
				{
					unregisterUI.Close();
					if (confirm) Impl.KGSession.Unregister(callback);
					else callback(new NZResult(NZResult.NZResultCode.UserCanceled));
				};
			});
		}

		static T Show<T>(string prefabName) where T : MonoBehaviour
		{
			GameObject prefab = Resources.Load<GameObject>(prefabName);
			GameObject go = (GameObject)GameObject.Instantiate(prefab);
			return go.AddComponent<T>();
		}
	}
}
