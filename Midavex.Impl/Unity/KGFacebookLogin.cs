/*
 * Runs a Facebook login through the Facebook.Unity assembly, which is loaded at run time and
 * reached only by reflection. LoginFacebook stores the callback and the connect-or-login flag in
 * static fields, loads the assembly, and then either calls FB.Init with OnInitComplete as its init
 * delegate or calls OnInitComplete directly if the SDK is already initialized. OnInitComplete asks
 * for read permissions and passes HandleResult as the result delegate. HandleResult turns the
 * Facebook result into an NZResult and, on success, builds an identity profile that it hands to
 * KGSession. A second LoginFacebook call before the first finishes replaces the stored callback
 * and flag.
 */
namespace Midavex.Impl.Unity {
	using System;
	using System.Collections.Generic;
	using Midavex.Base;
	using System.Reflection;

	public class KGFacebookLogin {
		// Login Callback
		private static Action<NZResult> loginCallback = null;
		/// <summary>
		/// When true, HandleResult sends the profile to KGSession.Connect; when false, to
		/// KGSession.Login.
		/// </summary>
		private static bool isConnectProcess = false;
		/// <summary>
		/// Loaded again on each LoginFacebook call; LogoutFacebook skips the SDK while this is
		/// null.
		/// </summary>
		private static Assembly facebookAssembly;
		private static object fbInstance;

		// 페이스북 로그인 OnLoad시 Method
		delegate void InitComplete ();
		//페이스북 로그인 종료시 Method
		delegate void HideUnity(bool isGameShown);

		/// <summary>
		/// Replaced by each successful Facebook login with a profile built from the user id and
		/// token string.
		/// </summary>
		public static KGIdpProfile currentIdpProfile { get; set; }

		// 페이스북 로그인 결과 처리
		private static void HandleResult(object result)
		{
			NZResult nzResult;
			Type fbResult = facebookAssembly.GetType("Facebook.Unity.LoginResult");

			PropertyInfo propError = fbResult.GetProperty( "Error" );
			PropertyInfo propRawResult = fbResult.GetProperty( "RawResult" );
			PropertyInfo propCancelled = fbResult.GetProperty( "Cancelled" );

			string error = Convert.ToString( propError.GetValue( result, null ) );
			string rawResult = Convert.ToString( propRawResult.GetValue( result, null ) );			
			bool cancelled = Convert.ToBoolean( propCancelled.GetValue( result, null ) );

			// Checks run in a fixed order: an error wins over a cancellation, and a cancellation
			// wins over a payload. For example, an empty error with Cancelled true gives 9001 even
			// if RawResult has text, and no error, no cancel and an empty RawResult gives 4001
			// "Empty Response".
			if( !String.IsNullOrEmpty(error) ) {
				nzResult = new NZResult( 4001, error );
			} else if( cancelled ) {
				nzResult = new NZResult( 9001, error );
			} else if( !String.IsNullOrEmpty(rawResult) ) {
				nzResult = new NZResult( 200, rawResult );
			} else {
				nzResult = new NZResult( 4001, "Empty Response" );
			}

			if (nzResult.isSuccess) {
				// The token is read from the same result object through its AccessToken property.
				PropertyInfo propAccessToken = fbResult.GetProperty( "AccessToken" );
				object accessToken = propAccessToken.GetValue( result, null );

				Type fbAccessToken = facebookAssembly.GetType("Facebook.Unity.AccessToken");
				PropertyInfo propUserID = fbAccessToken.GetProperty( "UserId" );
				PropertyInfo propTokenStr = fbAccessToken.GetProperty( "TokenString" );

				string _userID = Convert.ToString( propUserID.GetValue( accessToken, null ) );
				string _tokenString = Convert.ToString(  propTokenStr.GetValue( accessToken, null ) );

				KGDebug.Debug ("userId : "+ _userID);

				// KGIdpProfile 생성
				currentIdpProfile = KGIdpProfile.CreateFacebookAccount(_userID, _tokenString);
	
				// Connect vs Login 구분
				if( isConnectProcess ) {
					// In both branches the caller receives the session's result, not the Facebook
					// result.
					KGSession.Connect(
						currentIdpProfile, (NZResult loginResult) => {
							if( loginCallback != null ) {
								loginCallback( loginResult );
							}
						});
				} else {
					KGSession.Login(
						currentIdpProfile, (NZResult loginResult) => {
							if( loginCallback != null ) {
								loginCallback( loginResult );
							}
						});
				}
			} else {
				loginCallback (nzResult);
			}
		}

		// Facebook SDK 초기화가 완료된 후 Login 호출
		private static void OnInitComplete() {
			KGDebug.Debug ("OnInitComplete called");
			// This local holds the FB type and hides the static field; the properties are static,
			// so the target passed to GetValue is ignored.
			Type fbInstance = facebookAssembly.GetType ("Facebook.Unity.FB");
			PropertyInfo propFBInited = fbInstance.GetProperty ("IsInitialized", BindingFlags.Static | BindingFlags.Public);
			bool isInited = Convert.ToBoolean (propFBInited.GetValue (fbInstance, null));
			if (isInited) {
				MethodInfo methodLogin = fbInstance.GetMethod ("LogInWithReadPermissions");
				List<String> readPermissions = new List<String> {
						"public_profile",
						"email",
						"user_friends"
					};
				
				// The suffix `1 is the runtime name of a one-parameter generic type. Closing it
				// over ILoginResult gives the delegate type that the login method takes, and
				// HandleResult(object) can bind to it because its parameter accepts any reference
				// type.
				Type fbDelegateResult = facebookAssembly.GetType("Facebook.Unity.FacebookDelegate`1");
				Type loginResultType = facebookAssembly.GetType("Facebook.Unity.ILoginResult");
				Type fbHandleDelegate = fbDelegateResult.MakeGenericType (new Type[]{loginResultType});

				KGDebug.Debug("fbDelegate : "+ fbDelegateResult +", loginResultType : "+ loginResultType + ", fbHandleDelegate : "+ fbHandleDelegate);

				MethodInfo method = typeof(KGFacebookLogin).GetMethod("HandleResult", BindingFlags.NonPublic | BindingFlags.Static);
				Delegate handleResult = Delegate.CreateDelegate(fbHandleDelegate, null, method);

				// The login method is static, so it is invoked with a null target; the arguments
				// are the permission list and the bound delegate.
				methodLogin.Invoke(null, new System.Object[] { readPermissions, handleResult });
			} else {
				KGDebug.Debug ("Failed to Initialize the Facebook SDK");
			}
		}

		/// <summary>
		/// Matches the HideUnity signature and only logs.
		/// </summary>
		private static void OnHideUnity(bool isUnityShown) {
			KGDebug.Debug ("OnHideUnity called");
		}		

		/*--------------------------------------
			idpName facebook
		--------------------------------------*/

		public static void LoginFacebook(bool connectProcess, Action<NZResult> callback) {
			isConnectProcess = connectProcess;
			if (loginCallback != null) {
				loginCallback = null;
			}
			loginCallback = callback;

			if( facebookAssembly != null )
				facebookAssembly = null;

			facebookAssembly = Assembly.Load("Facebook.Unity");
			if (facebookAssembly == null) {
				KGDebug.Debug ("Facebook.Unity.dll is Not Exist.");
				callback.Invoke(new NZResult(NZResult.NZResultCode.NotSupported,"Facebook.Unity.dll is Not Exist."));
				return;
			}

			Type fbInstance = facebookAssembly.GetType("Facebook.Unity.FB");
			if (fbInstance != null)
				KGFacebookLogin.fbInstance = Activator.CreateInstance(fbInstance);

			//Property 접근
			PropertyInfo propFBInited = fbInstance.GetProperty ("IsInitialized", BindingFlags.Static | BindingFlags.Public);
			bool isInited = Convert.ToBoolean (propFBInited.GetValue (fbInstance, null));
			// Picks the public static Init overload with exactly three parameters. It passes
			// OnInitComplete as the first argument and null for the other two, so the login
			// continues once the SDK calls back.
			if (!isInited) {
				KGDebug.Debug ("FB.IsInitialized is false");
				//Method 접근
				MethodInfo[] methods = fbInstance.GetMethods( BindingFlags.Static | BindingFlags.Public );
				MethodInfo methodInit = null;
				foreach (MethodInfo method in methods) {
					if (method.Name.Equals("Init")) {
						KGDebug.Debug ("Method Name is Init()");
						if (method.GetParameters ().Length == 3) {
							KGDebug.Debug ("Method parameters length is 3");
							methodInit = method;
							break;
						}
					}
				}			

				Type fbInitDelegate = facebookAssembly.GetType("Facebook.Unity.InitDelegate");
				MethodInfo methodOnInited = typeof(KGFacebookLogin).GetMethod("OnInitComplete", BindingFlags.NonPublic | BindingFlags.Static);
				Delegate fbOnInited = Delegate.CreateDelegate(fbInitDelegate, null, methodOnInited);
				methodInit.Invoke (null, new System.Object[] {fbOnInited, null, null});
			} else {
				// The SDK is already initialized, so the login starts at once.
				OnInitComplete ();
			}
		}
		/// <summary>
		/// Calls FB.LogOut only if an earlier LoginFacebook loaded the assembly and IsLoggedIn is
		/// true; a non-null callback receives NZResult(200) either way.
		/// </summary>
		public static void LogoutFacebook(Action<NZResult> callback){
			if (facebookAssembly != null) {
				Type fbInstance = facebookAssembly.GetType("Facebook.Unity.FB");
				PropertyInfo propFBLogined = fbInstance.GetProperty ("IsLoggedIn", BindingFlags.Static | BindingFlags.Public);
				bool isLogined = Convert.ToBoolean (propFBLogined.GetValue (fbInstance, null));

				if(isLogined){
					MethodInfo methodLogout = fbInstance.GetMethod ("LogOut", BindingFlags.Static | BindingFlags.Public);
					methodLogout.Invoke (null, null);
				}
			}
			if (callback != null)
				callback( new NZResult(200));
		}
	}
}
