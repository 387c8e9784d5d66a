/*
 * Static helpers that forward calls to the native layer through InterfaceBroker, plus JSON and
 * result-building shortcuts over KGJson and KGResult. Several members first check
 * UnityEngine.Application.platform. The language, country and install referrer setters act only on
 * Android, while the push token and skip-data deletion take a local path on anything other than
 * Android or iOS. Only the two property getters hand a broker result back to the caller.
 */
using System;
using System.Collections.Generic;

namespace Midavex.SDK
{
	public sealed class KGInternalAPI
	{

		// accessTokenExpiryTime : Int64 [read only]
		public static Int64
		accessTokenExpiryTime
		{
			get
			{
				// Queried on every read rather than cached; the empty dictionary is passed because
				// the request takes no arguments.
				return Internal.InterfaceBroker.RequestGet<Int64>("Zinny://Internal.getAccessTokenExpiryTime", new Dictionary<string, object>());
			}
		}

		// localPushToken : string [read only]
		public static string
		localPushToken
		{
			get
			{
                // On Editor, desktop or WebGL builds the getter returns an empty string without
                // contacting the broker.
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
                {
                    return "";
                }
                else
                {
				    return Internal.InterfaceBroker.RequestGet<string>("Zinny://Internal.getLocalPushToken", new Dictionary<string, object>());

                }
            }
		}

		// obj : object
		// return : string
		public static string
		ObjectToJson(object obj)
		{
			return Base.KGJson.ObjectToJson(obj);
		}

		// json : string
		// return : Type
		public static Type
		JsonToObject<Type>(string json)
		{
			return Base.KGJson.JsonToObject<Type>(json);
		}

		// code : Int
		// description : string
		// message : string
		// return : KGResult
		public static KGResult
		CreateResult(int code, string description, string message)
		{
			// The three values are wrapped under the keys code, description and message; e.g.
			// CreateResult(0, "x", "y") builds a KGResult from {code:0, description:"x",
			// message:"y"}.
			return new KGResult(new Dictionary<string, object>
			{
				{"code", code},
				{"description", description},
				{"message", message}
			});
		}

        public static void
        DeleteSkipDataInLocalDevice()
		{
            // Off-device, the skip data is cleared through the local KGInternal implementation,
            // and the method returns before any broker request is made.
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.KGInternal.DeletePromotionSkipData();
                return;
            }

            // The return value of Request is ignored, so the caller gets no outcome from this
            // call.
            Internal.InterfaceBroker.Request("Zinny://Internal.deletePromotionSkipData", () => new Dictionary<string, object>
			{
			}, null);
		}

		// languageCode : string
		public static void
		SetLanguageCode(string languageCode)
		{
            // On any platform other than Android, iOS included, this returns without doing
            // anything.
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android)
            {
                return;
            }

            Internal.InterfaceBroker.Request("Zinny://Internal.setLanguageCode", () => new Dictionary<string, object>
			{
				{"languageCode", languageCode}
			}, null);
		}

        // countryCode : string
        public static void
        SetCountryCode(string countryCode)
        {
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android)
            {
                return;
            }

            Internal.InterfaceBroker.Request("Zinny://Internal.setCountryCode", () => new Dictionary<string, object>
            {
                {"countryCode", countryCode}
            }, null);
        }

        // referrer : string
        public static void
        SetInstallReferrer(string referrer)
        {
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android)
            {
                return;
            }

            Internal.InterfaceBroker.Request("Zinny://Internal.setInstallReferrer", () => new Dictionary<string, object>
            {
                {"referrer", referrer}
            }, null);
        }
		
        /// <summary>
        /// Sent on every platform, unlike the setters above, with an empty parameter dictionary.
        /// </summary>
        public static void
        RemoveUserInvitationData()
		{
            Internal.InterfaceBroker.Request("Zinny://Internal.removeUserInvitationData", () => new Dictionary<string, object>
            {
            }, null);
		}
	}
}
