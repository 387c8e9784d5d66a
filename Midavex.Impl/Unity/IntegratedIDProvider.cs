/*
 * Wraps an identity-provider class found at run time and forwards calls to it by member name
 * through reflection. Create looks for a public class in Midavex.SDK.IDP whose name matches the
 * code, instantiates it, and keeps both the instance and its Type; the property getters and the
 * Initialize, Login, Logout, Unregister and Refresh calls all go through that pair. A successful
 * Login saves the provider code in PlayerPrefs, and Logout and Unregister clear it, so lastIdpCode
 * names the provider last logged in with.
 */
using System;
using System.Linq;
using UnityEngine;
using Midavex.Base;

namespace Midavex.Impl.Unity
{
	public class IntegratedIDProvider
	{
		public string idpCode {
			get;
			private set;
		}
		
		private object impl {
			get;
			set;
		}

		private Type type {
			get;
			set;
		}

		/* Static */
		public static void Initialize() {
			KGDebug.Verbose("IntegratedIDProvider::Initialize");
		}

		public static bool IsIntegrated(string idpCode)
		{
			if(idpCode == KGIdpCode.Facebook)
			{
				if(Application.isEditor) return false;
				return false;
			}
			
			if(idpCode == KGIdpCode.Obnenix)
			{
				if(Application.isEditor) return false;

				return false;
			}

			return false;
		}

		/* 저장소 */
		public static string lastIdpCode
		{
			get
			{
				// Passing null as the default means a missing key gives null rather than an empty
				// string.
				var stored = PlayerPrefs.GetString("KG_LastIdpCode", (string)null);

				return stored;
			}
			set
			{
				PlayerPrefs.SetString("KG_LastIdpCode", value);
			}
		}

		public string accessToken {
			get
			{
				if (impl == null)
					return null;
				
				// Reads the property by name on the wrapped instance; if the wrapped class has no
				// public accessToken property, GetProperty returns null and this line throws
				// NullReferenceException.
				return (string)this.type.GetProperty("accessToken").GetValue(this.impl, new object[]{});
			}
		}

		public string userId {
			get {
				if(impl == null) return null;
				return (string)type.GetProperty("userId").GetValue(impl, new object[]{ });
			}
		}

		public bool isAuthorized
		{
			get
			{
				if(impl == null)
					return false;

				// A null impl gives false above; here the cast throws if the wrapped property is
				// not a bool.
				return (bool)type.GetProperty("isAuthorized").GetValue(impl, new object[]{});
			}
		}

		public static IntegratedIDProvider Create(string idpCode)
		{
			var ip = new IntegratedIDProvider();
			foreach(var asmb in AppDomain.CurrentDomain.GetAssemblies())
			{
				if(asmb.FullName.Contains("Assembly-CSharp"))
				{
					var classes = asmb.GetTypes()
						.Where(x => x.IsPublic)
						.Where(x => x.Namespace == "Midavex.SDK.IDP");
					
					foreach(var cls in classes)
					{
						// The match ignores case and the first match wins: idpCode "facebook"
						// selects a class named Facebook. Activator.CreateInstance needs a public
						// parameterless constructor on that class.
						if(string.Compare(cls.Name, idpCode, true) == 0)
						{
							ip.idpCode = idpCode;
							ip.type = cls;
							ip.impl = Activator.CreateInstance(cls);
							return ip;
						}
					}
				}
			}

			KGDebug.Warning("IntegratedIDProvider::Create : impl not found / " + idpCode);
			return null;
		}

		public void Initialize(Action<bool> callback)
		{
			KGDebug.Verbose("IntegratedIDProvider::Initialize" + this.idpCode);
			try
			{
				object[] args = { callback };
				// An exception thrown inside the target arrives here wrapped in
				// TargetInvocationException and is logged, not rethrown.
				this.type.InvokeMember("Initialize", System.Reflection.BindingFlags.InvokeMethod, null, this.impl, args);
			}
			catch(Exception e)
			{
				KGDebug.Error("IntegratedIDProvider::Initialize()");
				KGDebug.Exception(e);
			}
		}

		public void Login(Action<bool> callback)
		{
			KGDebug.Verbose("IntegratedIDProvider::Login" + this.idpCode);

			// Wraps the caller's callback so that a successful login is saved as lastIdpCode
			// before the caller sees the result; a failed login leaves the stored code as it was.
			Action<bool> localCallback = (isLoggedIn) =>
			{
				if(isLoggedIn)
					lastIdpCode = idpCode;
				callback(isLoggedIn);
			};

			object[] args = { localCallback };

			this.type.InvokeMember("Login", System.Reflection.BindingFlags.InvokeMethod, null, this.impl, args);
		}

		public void Logout(Action<bool> callback)
		{
			KGDebug.Verbose("IntegratedIDProvider::Logout : " + this.idpCode);
			object[] args = { callback };

			this.type.InvokeMember("Logout", System.Reflection.BindingFlags.InvokeMethod, null, this.impl, args);
			// Cleared as soon as the call returns, without waiting for the callback or its result.
			lastIdpCode = null;
		}

		public void Unregister(Action<bool> callback)
		{
			KGDebug.Verbose("IntegratedIDProvider::Unregister" + this.idpCode);
			object[] args = { callback };

			this.type.InvokeMember("Unregister", System.Reflection.BindingFlags.InvokeMethod, null, this.impl, args);
			lastIdpCode = null;
		}

		public void Refresh(Action<bool> callback)
		{
			KGDebug.Verbose("IntegratedIDProvider::Refresh" + this.idpCode);
			object[] args = { callback };

			this.type.InvokeMember("Refresh", System.Reflection.BindingFlags.InvokeMethod, null, this.impl, args);
		}
	}
}
