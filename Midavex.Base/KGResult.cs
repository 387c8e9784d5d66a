/*
 * Defines numeric result codes and a dictionary-backed API result that stores its code,
 * description and message under string keys. Each property reads through GetValueOrDefault, so a
 * missing or wrongly typed entry yields Failure (9999) for code and an empty string for text.
 * isSuccess is true only when code equals Success (200). Create builds a result from a code and a
 * description, using the code's digits when no description is given.
 */
using System;
using System.Collections.Generic;

namespace Midavex.Base
{
	public class KGResultCode
	{
		/// <summary>
		/// Values below 1000 match HTTP status numbers; the larger values are SDK codes.
		/// </summary>
		public static readonly int Success = 200;

		public static readonly int BadRequest = 400;
		public static readonly int AuthFailure = 401;
		public static readonly int Forbidden = 403;
		public static readonly int NotFound = 404;
		/// <summary>
		/// NotExistData and AlreadyUsedIDPAccount share 406, so a code alone cannot tell them
		/// apart.
		/// </summary>
		public static readonly int NotExistData = 406;
		public static readonly int AlreadyUsedIDPAccount = 406;
		public static readonly int ConflictData = 409;
		public static readonly int InternalError = 500;		
		public static readonly int ServiceUnavailable = 503;
		
		public static readonly int NetworkFailure = 1001;
		public static readonly int ServerTimeout = 2001;		
		public static readonly int ServerException = 2002;
		public static readonly int ServerInvalidResponse = 2003;
		public static readonly int ServerConnectionFailed = 2004;
		
		public static readonly int InitializationFailed = 3000;
		public static readonly int NotInitialized = 3001;
		public static readonly int NotAuthorized = 3002;
		
		public static readonly int InvalidParameter = 4000;
		public static readonly int ClientException = 4001;
		public static readonly int InvalidState = 4002;
		
		public static readonly int IdpAuthFailure = 4010;
		
		public static readonly int NotSupported = 5001;
		
		internal static readonly int APINotExists = 6001;
		
		public static readonly int UserCanceled = 9001;

		public static readonly int AppTerminate = 9900;

		public static readonly int Failure = 9999;
	}

	[Serializable]
	public class KGApiResult : KGObject<String, object> {
		private static readonly String keyCode 			= "code";
		private static readonly String keyDescription 	= "description";
		private static readonly String keyMessage 		= "message";

		internal KGApiResult() {
		}

		/// <summary>
		/// The base parameterless constructor runs first and creates an empty Dictionary, which
		/// these setters then fill.
		/// </summary>
		internal KGApiResult(int code, String description) {
			this.code 			= code;
			this.description 	= description;
		}

		/// <summary>
		/// Wraps the given dictionary directly. The base constructor logs a warning if it is null.
		/// </summary>
		internal KGApiResult(Dictionary<String, object> dic) : base(dic){
		}

		public virtual int code {
			// The stored value is cast to int, so a code held as another numeric type, such as a
			// boxed long, fails the cast and reads as Failure.
			get { return this.GetValueOrDefault(keyCode, KGResultCode.Failure); }
			internal set { this[keyCode] = value; }
		}

		public virtual String description {
			get { return this.GetValueOrDefault(keyDescription, ""); }
			internal set { this[keyDescription] = value; }
		}

		public virtual String message {
			get { return this.GetValueOrDefault(keyMessage, ""); }
			// A null message is stored as an empty string.
			internal set { if(value == null) this[keyMessage] = ""; else this[keyMessage] = value; }
		}

		public virtual bool isSuccess {
			get {
				if (code == KGResultCode.Success) return true;
				else return false;
			}
		}
		
		internal static KGApiResult Create(int code, String description) {
			KGApiResult result = new KGApiResult ();
			result.code = code;
			result.description = description;
			return result;
		}
		
		internal static KGApiResult Create(int code) {
			// The description becomes the code's text, so Create(404) gives the description "404".
			return Create (code, code.ToString());
		}

		public override string ToString () {			
			return String.Format("<KGResult code : {0} \r\nmsg : {1} \r\ndescription : {2}>", code.ToString(), message, description);
		}
	}
}
