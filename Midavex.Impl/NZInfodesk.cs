/*
 * Wraps the server's infodesk response in a string-keyed dictionary and exposes typed, defaulted
 * views of its entries. The dictionary constructor copies the notices, IdP codes and supported
 * features into lists. It then merges the nested "sdk", "publisher", "appOption" and
 * "capriAppOption" dictionaries into the top level, so getters can read their keys directly, and
 * records clock skew against the server timestamp. Status strings are parsed into enums, and
 * missing or unrecognised values fall back to fixed defaults. Whether a notice or a recommended
 * update is shown depends on the supported-feature list and on read marks in PlayerPrefs. The
 * ShouldPresent methods read those marks and the Write…Read methods set them, so the daily and
 * once rules only hold if callers write the mark after showing.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Internal;
using Midavex.Impl.Common;
using System.Text.RegularExpressions;

namespace Midavex.Impl
{	
	/** @brief Class for handling Infodesk information */
	[System.Serializable]
	public sealed class NZInfodesk : NZObject<string, object>
	{
		/** @brief current infodesk */
		[ResponseId("infodesk")]
		public static NZInfodesk currentInfodesk
		{
			// Returns whatever instance NZCore currently holds; NZInfodeskNotice.message reads the
			// server time through this, not through the infodesk the notice came from.
			get { return NZCore.instance.infodesk; }
		}
		#region property
		/** @brief application service status. */
		public enum NZInfodeskAppServiceStatus
		{
			/** @brief Ready */
			Ready = 0,
			/** @brief Open */
			Open,
			/** @brief Close */
			Close
		}
		
		/** @brief application update states. */
		public enum NZInfodeskAppUpdateStatus
		{
			/** @brief No need to update */
			NoNeedToUpdate = 0,
			/** @brief Updatable version */
			UpdateRecommended,
			/** @brief Must update */
			UpdateRequired
		}

		/** @brief Server connection type. */
		public enum KGServerConnectionType
		{
			/** @brief wss connection */
			WSS = 0,
			HTTPS = 1,
		}
		
		/** @brief Update application status. */
		public NZInfodeskAppUpdateStatus appUpdateStatus
		{
			get {
				// A missing key gives null, which the parser maps to NoNeedToUpdate, as it does
				// any unrecognised text.
				string appUpdateStatusStr = this.GetValueOrDefault(keyAppUpdateStatus, (string)null);
				return GetAppUpdateStatusFromString(appUpdateStatusStr);
			}
		}
		
		/** @brief Application status */
		public NZInfodeskAppServiceStatus appServiceStatus
		{
			get {
				// Both a missing key and an unrecognised value parse to Open, not Ready.
				string appServiceStatusStr = this.GetValueOrDefault(keyAppServiceStatus, (string)null);
				return GetAppServiceStatusFromString(appServiceStatusStr);
			}
		}
		
		/** @brief Server connection type */
		public KGServerConnectionType serverConnectionType
		{
			get {
				// Defaults to "https" when the key is absent; only the exact lowercase string
				// "wss" selects WSS, so "WSS" or any other text gives HTTPS.
				string connectedTypeStr = this.GetValueOrDefault(keyServerConnectionType, "https");
				return GetServerConnectionTypeFromString(connectedTypeStr);
			}
		}
		
		/** @brief Latest version of the app. */
		public string appLatestVersion
		{
			get { return this.GetValueOrDefault(keyAppLatestVersion, (string)null); }
		}
		
		/** @brief Download url. */
		public string marketUrl
		{
			get { return this.GetValueOrDefault(keyMarketUrl, (string)null); }
		}

		/// <summary>
		/// Local Unix time in milliseconds, corrected by the skew measured when the object was
		/// built. For example, if the local clock read 1,000,050,000 while the server timestamp was
		/// 1,000,000,000, _timeDiff is 50,000 and is subtracted here. A skew under 20,000 ms is
		/// stored as 0, so the local clock is used unchanged.
		/// </summary>
		public long currentTimeMillis
		{
			get {
				return (long)(System.DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds - _timeDiff;
			}
		}
		/** @brief Time stamp. */
		public long serverTime
		{
			// Reads 0 when the timestamp is absent, and BuildSubitems then measures skew against a
			// server time of the Unix epoch.
			get { return this.GetValueOrDefault(keyTimestamp, (long)0); }
		}
		
		/** @brief Game server address. */
		public string gameServerAddr
		{
			get { return this.GetValueOrDefault(keyGameServerAddr, (string)null); }
		}
		
		/** @brief CDN address. */
		public string cdnAddr
		{
			get { return this.GetValueOrDefault(keyCDNAddr, (string)null); }
		}
		
		/** @brief Inspection of the application. */
		public string appVerSvcStatus
		{
			get { return this.GetValueOrDefault(keyAppVerSVCStatus, (string)null); }
		}
		
		/** @brief Notice list. */
		public List<NZInfodeskNotice> notices { get; internal set; }

		/** @brief appOption instance. */
		public NZInfodeskAppOption appOption { get; internal set; }

		/** @brief sdkOption instance. */
		public NZInfodeskSdkOption sdkOption { get; internal set; }

		/** @brief support id list. */
		public List<string> supportedIdpCodes { get; internal set; }

		/** @brief support feature list. */
		public List<string> supportedFeatures { get; internal set; }

		/** @brief using player online. */
		public bool usePlayerOnline => this.ContainsKey(keyUserPlayerOnline);

		/// <summary>
		/// The terms-of-service keys are usually nested under appOption in the response; this
		/// top-level read finds them because BuildSubitems merges those nested entries in.
		/// </summary>
		public string agreementUrl => this.GetValueOrDefault(keyAgreementUrl, (string) null);

		public string agreementVersion => this.GetValueOrDefault(keyAgreementVersion, (string) null);

		public string zatRefreshInterval => this.GetValueOrDefault(keyZatRefreshInterval, (string) null);

		/// <summary>
		/// Defaults of 120000 and 10000 apply only when the key is absent. NZInfodeskAppOption
		/// reads the same heartbeat key as a string instead.
		/// </summary>
		public float heartbeatInterval => this.GetValueOrDefault(keyHeartbeatInterval, (float) 120000);
		public float sessionTimeout => this.GetValueOrDefault(keySessionTimeout, (float) 10000);

		/** @brief Infodesk refresh interval. */
		public string refreshInfodeskInterval => this.GetValueOrDefault(keyRefreshInfodeskInterval, (string) null);

		public string socialPushMessage => this.GetValueOrDefault(keySocialPushMessage, (string) null);
		/// <summary>
		/// Yields 0 when the key is absent.
		/// </summary>
		public int socialPushReceiverCount => this.GetValueOrDefault(keySocialPushReceiverCount, (int) 0);


		/** @brief user age check. */
		public int userAgeCheck => this.GetValueOrDefault(keyUserAgeCheck, (int) 0);

		/** @brief Whether automatic infodesk refresh is stopped. */
		public bool hasStopAutoRefreshInfodesk => this.ContainsKey(keyStopAutoRefreshInfodesk);

		/// <summary>
		/// Presence-only flag, like usePlayerOnline and hasStopAutoRefreshInfodesk: the stored
		/// value is never inspected, so even a false value reads as true.
		/// </summary>
		public bool isUseHttpHeartbeat => this.ContainsKey(keyIsUseHttpHeartbeat);

		/// <summary>
		/// Server-skew offset in milliseconds, set once by BuildSubitems; it stays 0 for objects
		/// made with the parameterless constructor.
		/// </summary>
		private long _timeDiff;

		/** @brief Whitelist status */
		public bool isWhiteList
		{
			get {
				// A missing key reads as not whitelisted.
				bool isWhiteListRes = this.GetValueOrDefault(keyIsWhiteList, false);
				return isWhiteListRes;
			}
		}
		#endregion

		/// <summary>
		/// Produces JSON-like text. The enums are written back as their wire strings through the
		/// Get…String helpers, values are inserted between quotes without escaping, and a null
		/// value prints as empty.
		/// </summary>
		public override string ToString ()
		{
			return "{" + string.Format(
				"\"appLatestVersion\":\"{0}\"" +
					",\"appUpdateStatus\":\"{1}\"" +
					",\"appServiceStatus\":\"{2}\"" +
					",\"marketUrl\":\"{3}\"" +
					",\"notices\":{4}",
					appLatestVersion,
					GetAppUpdateStatusString(appUpdateStatus),
					GetAppServiceStatusString(appServiceStatus),
					marketUrl,
					NZString.GetStringFromList(notices)) + "}";
		}

		/// <summary>
		/// Case-sensitive exact match of "maintenance" against supportedFeatures, which only
		/// BuildSubitems fills.
		/// </summary>
		internal bool IsMaintenanceAvailable()
		{
			foreach(string featureId in supportedFeatures){
				if(featureId.Equals(keyMaintenance)){
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Case-sensitive exact match of "urgentNotice"; ShouldPresentNotice uses this to suppress
		/// urgent notices the server has not enabled.
		/// </summary>
		internal bool IsUrgentNoticeAvailable()
		{
			foreach(string featureId in supportedFeatures){
				if(featureId.Equals(keyUrgentNotice)){
					return true;
				}
			}
			
			return false;
		}

		#region for sdk

		/// <summary>
		/// Finds the first warningSDK entry whose "version", converted to text, equals sdkVersion
		/// and returns that text. The result is therefore either sdkVersion itself or "" when there
		/// is no match, no array, or the entry lacks a version.
		/// </summary>
		public string WarningSDKVersion(string sdkVersion) {
			var warningSDKArr = this.GetValueOrDefault(keyWarningSDK, (Dictionary<string, object>[]) null);
			if (warningSDKArr != null)
			{
				foreach (var warningSDK in warningSDKArr)
				{
					if ( warningSDK.ContainsKey(keyWarningVersion) )
					{
						if (sdkVersion == Convert.ToString(warningSDK[keyWarningVersion]))
						{
							return Convert.ToString(warningSDK[keyWarningVersion]);
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Returns the "level" of the first entry whose version matches sdkVersion, converted with
		/// Convert.ToInt32 (for example a stored 2L gives 2). The result is 0 if there is no match,
		/// or if the matching entry has no level; later entries are not checked.
		/// </summary>
		public int WarningSDKLevel(string sdkVersion) {
			var warningSDKArr = this.GetValueOrDefault(keyWarningSDK, (Dictionary<string, object>[]) null);
			
			if (warningSDKArr != null)
			{
				foreach (var warningSDK in warningSDKArr)
				{
					if ( warningSDK.ContainsKey(keyWarningVersion) )
					{
						if (sdkVersion == Convert.ToString(warningSDK[keyWarningVersion])) {
							if ( warningSDK.ContainsKey(keyWarningLevel) )
								return Convert.ToInt32(warningSDK[keyWarningLevel]);
							return 0;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Typed view over the appOption dictionary alone. It has its own key constants, and its
		/// heartbeatInterval is returned as a string.
		/// </summary>
		[System.Serializable]
		public sealed class NZInfodeskAppOption : NZObject<string, object>
		{
			public string agreementUrl => this.GetValueOrDefault(keyAgreementUrl, (string) null);
			public string agreementVersion => this.GetValueOrDefault(keyAgreementVersion, (string) null);
			
			public string zatRefreshInterval => this.GetValueOrDefault(keyZatRefreshInterval, (string) null);
			public string heartbeatInterval => this.GetValueOrDefault(keyHeartbeatInterval, (string) null);

			/** @brief Infodesk refresh interval. */
			public string refreshInfodeskInterval => this.GetValueOrDefault(keyRefreshInfodeskInterval, (string) null);

			public string socialPushMessage => this.GetValueOrDefault(keySocialPushMessage, (string) null);
			public int socialPushReceiverCount => this.GetValueOrDefault(keySocialPushReceiverCount, (int) 0);

			/** @brief user age check. */
			public int userAgeCheck => this.GetValueOrDefault(keyUserAgeCheck, (int) 0);

			/** @brief Whether automatic infodesk refresh is stopped. */
			public bool hasStopAutoRefreshInfodesk => this.ContainsKey(keyStopAutoRefreshInfodesk);

			/// <summary>
			/// Only the two terms-of-service fields are included.
			/// </summary>
			public override string ToString()
			{
				return "{" + string.Format("\"agreementUrl\":\"{0}\"" +
											   ",\"agreementVersion\":\"{1}\"",
										   agreementUrl,
										   agreementVersion) + "}";
			}

			/// <summary>
			/// Wraps the given dictionary through the base constructor; no lists or flattening are
			/// built here.
			/// </summary>
			internal NZInfodeskAppOption(Dictionary<string, object> dic)
				: base(dic)
			{
			}

			private static readonly string keyAgreementUrl = "termsOfServiceUrl";
			private static readonly string keyAgreementVersion = "termsOfServiceVer";
			private static readonly string keyZatRefreshInterval = "zatRefreshIntervalMin";
			private static readonly string keyHeartbeatInterval = "heartbeatInterval";
			private static readonly string keyRefreshInfodeskInterval = "refreshInfodeskIntervalMin";
			private static readonly string keySocialPushMessage = "socialPushMessage";
			private static readonly string keySocialPushReceiverCount = "socialPushReceiverCount";
			private static readonly string keyUserAgeCheck = "userAgeCheck";
			private static readonly string keyStopAutoRefreshInfodesk = "stopAutoRefreshInfodesk";
		}

		/// <summary>
		/// One notice entry from the "notices" array, built by BuildSubitems from each array
		/// element.
		/// </summary>
		[System.Serializable]
		public sealed class NZInfodeskNotice : NZObject<string, object>
		{
			public string noticeId => this.GetValueOrDefault(keyNoticeId, (string) null);

			public enum NZActionOnClose {
				None = 0,
				Terminate
			}
			public string message {
				get {
					// The message is the stored text with every ${remain_total_minute} placeholder
					// replaced by the minutes left until endTime. That count is measured from the
					// current infodesk's serverTime, truncated toward zero, plus one. For example,
					// 330,000 ms left is 5.5 minutes, truncated to 5, giving 6.
					var msg = this.GetValueOrDefault(keyMessage, (string)null);
					var start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
					var end = start.AddMilliseconds(Midavex.Impl.NZInfodesk.currentInfodesk.serverTime);
					var finish = start.AddMilliseconds(endTime);
					var diff = (int)(finish - end).TotalMinutes + 1;
					
					// Regex.Escape makes the $, { and } characters literal, and the match ignores
					// case.
					var TOTAL_MINUTE = "${remain_total_minute}";
					// Doubling any "$" stops the replacement text from being read as a regex
					// substitution pattern.
					msg =  Regex.Replace(msg, Regex.Escape(TOTAL_MINUTE), diff.ToString().Replace("$", "$$"), RegexOptions.IgnoreCase);

					return msg;
				}
			}
			
			public string link => this.GetValueOrDefault(keyLink, (string) null);

			

			public enum NZNoticeType {
				Maintenance = 0,
				UrgentNotice
			}
			
			/// <summary>
			/// Defaults to "maintenance" when the key is absent; see NoticeType for how other
			/// values map.
			/// </summary>
			public NZNoticeType noticeType {
				get {
					string typeString = this.GetValueOrDefault(keyNoticeType, "maintenance");
					return NoticeType(typeString);
				}
			}
			
			/// <summary>
			/// Defaults to "none"; only the exact string "terminate" maps to Terminate.
			/// </summary>
			public NZActionOnClose actionOnClose {
				get {
					string actionStr = this.GetValueOrDefault(keyActionOnClose, "none");
					return ActionOnClose(actionStr);
				}
			}
			/// <summary>
			/// Notice end time based on server, unix time.
			/// </summary>
			/// <value>The end time.</value>
			public long endTime => this.GetValueOrDefault(keyEndTime, (long) 0);

			public enum NZDisplayRule {
				Once = 0,
				Daily,
				Always
			}

			/// <summary>
			/// A notice without a displayRule is treated as Always, so ShouldPresentNotice never
			/// suppresses it by read date.
			/// </summary>
			public NZDisplayRule displayRule => this.GetValueOrDefault(keyDisplayRule, NZDisplayRule.Always);

			private NZActionOnClose ActionOnClose(string action)
			{
				// Case-sensitive comparison; "Terminate" or any other text falls through to None.
				if(action.Equals("terminate")){
					return NZActionOnClose.Terminate;
				}
				return NZActionOnClose.None;
			}
			
			private NZNoticeType NoticeType(string type)
			{
				// Only the exact "maintenance" gives Maintenance; every other string, including
				// unknown ones, maps to UrgentNotice.
				if(type.Equals("maintenance")){
					return NZNoticeType.Maintenance;
				}				
				return NZNoticeType.UrgentNotice;
			}

			/// <summary>
			/// The message here is the substituted text, so it reflects the current server time.
			/// </summary>
			public override string ToString()
			{
				return "{" + string.Format("\"noticeId\":\"{0}\"" +
											   ",\"message\":\"{1}\"" +
											   ",\"link\":\"{2}\"" +
											   ",\"actionOnClose\":\"{3}\"" +
											   ",\"displayRule\":\"{4}\"" +
											   ",\"noticeType\":\"{5}\"",
										   noticeId,
										   message,
										   link,
										   actionOnClose,
										   displayRule,
										   noticeType.ToString()) + "}";
			}

			internal NZInfodeskNotice(Dictionary<string, object> dic)
				: base(dic)
			{
			}

			private static readonly string keyNoticeId = "noticeId";
			private static readonly string keyMessage = "msg";
			private static readonly string keyLink = "link";
			private static readonly string keyNoticeType = "noticeType";
			private static readonly string keyDisplayRule = "displayRule";
			private static readonly string keyActionOnClose = "actionOnClose";
			private static readonly string keyEndTime = "periodEndTime";
		}

		/// <summary>
		/// Typed view over an sdk options dictionary. Its warning lookups behave the same as the
		/// outer class's, but they read this object's own entries.
		/// </summary>
		[System.Serializable]
		public sealed class NZInfodeskSdkOption : NZObject<string, object>
		{
			public string heartbeatInterval => this.GetValueOrDefault(keyHeartbeatInterval, (string) null);

			/// <summary>
			/// Returns sdkVersion if a warningSDK entry has a matching version, otherwise "".
			/// </summary>
			public string WarningSDKVersion(string sdkVersion) {
				var warningSDKArr = this.GetValueOrDefault(keyWarningSDK, (Dictionary<string, object>[]) null);
				if (warningSDKArr != null)
				{
					foreach (var warningSDK in warningSDKArr)
					{
						if ( warningSDK.ContainsKey(keyWarningVersion) )
						{
							if (sdkVersion == Convert.ToString(warningSDK[keyWarningVersion]))
							{
								return Convert.ToString(warningSDK[keyWarningVersion]);
							}
						}
					}
				}
				return "";
			}
			/// <summary>
			/// Returns the level of the first entry whose version matches, or 0 when there is no
			/// match, no array, or no level.
			/// </summary>
			public int WarningSDKLevel(string sdkVersion) {
				var warningSDKArr = this.GetValueOrDefault(keyWarningSDK, (Dictionary<string, object>[]) null);
				
				if (warningSDKArr != null)
				{
					foreach (var warningSDK in warningSDKArr)
					{
						if ( warningSDK.ContainsKey(keyWarningVersion) )
						{
							if (sdkVersion == Convert.ToString(warningSDK[keyWarningVersion])) {
								if ( warningSDK.ContainsKey(keyWarningLevel) )
									return Convert.ToInt32(warningSDK[keyWarningLevel]);
								return 0;
							}
						}
					}
				}

				return 0;
			}

			internal NZInfodeskSdkOption(Dictionary<string, object> dic)
				: base(dic)
			{
			}

			private static readonly string keyHeartbeatInterval = "heartbeatInterval";
			private static readonly string keyWarningSDK = "warningSDK";
			private static readonly string keyWarningVersion = "version";
			private static readonly string keyWarningLevel = "level";
		}
		#endregion

		#region local helper method
		/// <summary>
		/// Wire names of the response fields; the outer getters read them after BuildSubitems has
		/// merged the nested sections in.
		/// </summary>
		private static readonly string keyPublisher = "publisher";
		private static readonly string keyAppOption = "appOption";
		private static readonly string keyCapriAppOption = "capriAppOption";
		private static readonly string keyNotices = "notices";
		private static readonly string keySdk = "sdk";
		private static readonly string keyTimestamp = "timestamp";
		private static readonly string keyAppVerSVCStatus = "appVerSvcStatus";
		private static readonly string keyAppServiceStatus = "svcStatus";
		private static readonly string keyReady = "ready";
		private static readonly string keyOpen = "open";
		private static readonly string keyClose = "close";		
		private static readonly string keyAppLatestVersion = "verRecent";
		private static readonly string keyAppUpdateStatus = "appVerStatus";
		private static readonly string keyNoNeedToUpdate = "noNeedToUpdate";
		private static readonly string keyUpdateRequired = "updateRequired";
		private static readonly string keyUpdateRecommended = "updateRecommended";
		private static readonly string keyGameServerAddr = "gameServerAddr";
		private static readonly string keyCDNAddr = "cdnAddr";
		private static readonly string keyMarketUrl = "marketUrl";
		private static readonly string keyIsWhiteList = "isWhiteList";
		private static readonly string keyServerConnectionType = "serverConnectionType";
		private static readonly string keyWss = "wss";
		
		private static readonly string keySupportedFeatures = "supportedFeatures";
		private static readonly string keyUrgentNotice = "urgentNotice";
		private static readonly string keyMaintenance = "maintenance";
		
		private static readonly string keySupportedIdpCodes = "supportedIdpCodes";
		private static readonly string keyAgreementUrl = "termsOfServiceUrl";
		private static readonly string keyAgreementVersion = "termsOfServiceVer";
		private static readonly string keyZatRefreshInterval = "zatRefreshIntervalMin";
		private static readonly string keyHeartbeatInterval = "heartbeatInterval";
		private static readonly string keyRefreshInfodeskInterval = "refreshInfodeskIntervalMin";
		private static readonly string keySocialPushMessage = "socialPushMessage";
		private static readonly string keySocialPushReceiverCount = "socialPushReceiverCount";
		private static readonly string keyUserAgeCheck = "userAgeCheck";
		private static readonly string keyStopAutoRefreshInfodesk = "stopAutoRefreshInfodesk";
		
		private static readonly string keyWarningSDK = "warningSDK";
		private static readonly string keyWarningVersion = "version";
		private static readonly string keyWarningLevel = "level";

		private static readonly string keyUserPlayerOnline = "usePlayerOnline";
		private static readonly string keyIsUseHttpHeartbeat = "useHttpHeartbeat";
		private static readonly string keySessionTimeout = "sessionTimeout";
		/// <summary>
		/// Inverse of GetAppUpdateStatusFromString, used by ToString; any value outside the enum
		/// gives "noNeedToUpdate".
		/// </summary>
		private static string GetAppUpdateStatusString(NZInfodeskAppUpdateStatus appUpdateStatus)
		{
			if (appUpdateStatus == NZInfodeskAppUpdateStatus.NoNeedToUpdate) {
				return keyNoNeedToUpdate;
			} else if (appUpdateStatus == NZInfodeskAppUpdateStatus.UpdateRecommended) {
				return keyUpdateRecommended;
			} else if (appUpdateStatus == NZInfodeskAppUpdateStatus.UpdateRequired) {
				return keyUpdateRequired;
			}
			return keyNoNeedToUpdate;
		}
		
		/// <summary>
		/// Comparisons ignore case under the current culture; null and unrecognised text both give
		/// NoNeedToUpdate.
		/// </summary>
		private static NZInfodeskAppUpdateStatus GetAppUpdateStatusFromString(string appUpdateStatusStr)
		{
			if (appUpdateStatusStr == null || appUpdateStatusStr.Equals(keyNoNeedToUpdate, StringComparison.CurrentCultureIgnoreCase)) {
				return NZInfodeskAppUpdateStatus.NoNeedToUpdate;
			} else if (appUpdateStatusStr.Equals(keyUpdateRecommended, StringComparison.CurrentCultureIgnoreCase)) {
				return NZInfodeskAppUpdateStatus.UpdateRecommended;
			} else if (appUpdateStatusStr.Equals(keyUpdateRequired, StringComparison.CurrentCultureIgnoreCase)) {
				return NZInfodeskAppUpdateStatus.UpdateRequired;
			}
			return NZInfodeskAppUpdateStatus.NoNeedToUpdate;
		}
		
		/// <summary>
		/// Any value outside the enum gives "open", matching the parser's fallback.
		/// </summary>
		private static string GetAppServiceStatusString(NZInfodeskAppServiceStatus appServiceStatus)
		{
			if (appServiceStatus == NZInfodeskAppServiceStatus.Ready) {
				return keyReady;
			} else if (appServiceStatus == NZInfodeskAppServiceStatus.Open) {
				return keyOpen;
			} else if (appServiceStatus == NZInfodeskAppServiceStatus.Close) {
				return keyClose;
			}
			return keyOpen;
		}
		
		/// <summary>
		/// Null, unrecognised text and "open" all give Open; only "ready" and "close" give the
		/// other values, compared without regard to case.
		/// </summary>
		private static NZInfodeskAppServiceStatus GetAppServiceStatusFromString(string appServiceStatusStr)
		{
			if (appServiceStatusStr == null) {
				return NZInfodeskAppServiceStatus.Open;
			}
			if (appServiceStatusStr.Equals(keyReady, StringComparison.CurrentCultureIgnoreCase)) {
				return NZInfodeskAppServiceStatus.Ready;
			} else if (appServiceStatusStr.Equals(keyOpen, StringComparison.CurrentCultureIgnoreCase)) {
				return NZInfodeskAppServiceStatus.Open;
			} else if (appServiceStatusStr.Equals(keyClose, StringComparison.CurrentCultureIgnoreCase)) {
				return NZInfodeskAppServiceStatus.Close;
			}
			return NZInfodeskAppServiceStatus.Open;
		}
		
		/// <summary>
		/// Unlike the other parsers, this comparison is ordinal and case-sensitive.
		/// </summary>
		private static KGServerConnectionType GetServerConnectionTypeFromString(string type)
		{
			if (type.Equals(keyWss)) {
				return KGServerConnectionType.WSS;
			}
			
			return KGServerConnectionType.HTTPS;
		}
		#endregion

		#region constructor
		/// <summary>
		/// Leaves notices, supportedIdpCodes and supportedFeatures null and _timeDiff at 0, since
		/// BuildSubitems is not run.
		/// </summary>
		internal NZInfodesk() {
		}
		
		/// <summary>
		/// The base constructor must populate the dictionary first, because BuildSubitems reads its
		/// entries.
		/// </summary>
		internal NZInfodesk(Dictionary<string, object> dic) : base(dic) {
			BuildSubitems();
		}
		
		/// <summary>
		/// Replaces all three lists with fresh ones on each call, then merges the nested sections
		/// and measures skew.
		/// </summary>
		private void BuildSubitems() {
			notices = new List<NZInfodeskNotice>();
			
			// A missing array yields an empty list. Each element must be a Dictionary<string,
			// object>, or the cast throws.
			var noticesArray = this.GetValueOrDefault (keyNotices, new object[0]);
			foreach(var obj in noticesArray) {			
				notices.Add(new NZInfodeskNotice((Dictionary<string, object>)obj));
			}

			supportedIdpCodes = new List<string>();
			var tempIdpCodes = this.GetValueOrDefault(keySupportedIdpCodes, new object[0]);
			foreach (var data in tempIdpCodes)
			{
				// Convert.ToString turns non-string entries such as numbers into text before they
				// are stored.
				supportedIdpCodes.Add(Convert.ToString(data));
			}

			supportedFeatures = new List<string>();
			var tempSupportedFeatures = this.GetValueOrDefault(keySupportedFeatures, new object[0]);
			foreach (var data in tempSupportedFeatures)
			{
				supportedFeatures.Add(Convert.ToString(data));
			}

			/*
			 * Flatten!
			 * now one-depth data.
			 */
			var sdkObj = new NZObject<string, object>(this.GetValueOrDefault(keySdk, new Dictionary<string, object>()));
			// The sections are merged in order sdk, publisher, appOption, capriAppOption, each
			// taken from the dictionary with an empty one as default. After this, keys like
			// termsOfServiceUrl or warningSDK can be read at the top level.
			this.AddRange(sdkObj);

			var publisherObj = new NZObject<string, object>(this.GetValueOrDefault(keyPublisher, new Dictionary<string, object>()));
			this.AddRange(publisherObj);

			var appOptionObj = new NZObject<string, object>(this.GetValueOrDefault(keyAppOption, new Dictionary<string, object>()));
			this.AddRange(appOptionObj);

			var capriAppOptionObj = new NZObject<string, object>(this.GetValueOrDefault(keyCapriAppOption, new Dictionary<string, object>()));
			this.AddRange(capriAppOptionObj);

			// Skew is the local Unix milliseconds minus serverTime. For example, a clock 15,000 ms
			// ahead is stored as 0, while one 60,000 ms ahead is stored as 60,000 and later
			// subtracted in currentTimeMillis.
			var timeDiff = (long)(System.DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds - serverTime;
			if (Math.Abs(timeDiff) < 20000)
				_timeDiff = 0;
			else
				_timeDiff = timeDiff;
		// Logs every entry after merging, at verbose level.
		foreach (KeyValuePair<string, object> kvp in this) {
		    KGDebug.Verbose("key: " + kvp.Key + " : value: " + kvp.Value);
 		}

		}
		#endregion
		
		#region helper methods
		/// <summary>
		/// A null notice is never shown. Otherwise the notice must have its type enabled in
		/// supportedFeatures, and then the PlayerPrefs read mark decides whether it is shown.
		/// </summary>
		internal bool ShouldPresentNotice(NZInfodeskNotice notice) {
			if(notice == null)
				return false; 
			
			if(notice.noticeType == NZInfodeskNotice.NZNoticeType.UrgentNotice){
				if(IsUrgentNoticeAvailable() == false){
					return false;
				}
			}
			
			if(notice.noticeType == NZInfodeskNotice.NZNoticeType.Maintenance){
				if(IsMaintenanceAvailable() == false){
					return false;
				}
			}
			
			// The read mark is keyed by noticeId. No mark, or an empty one, means the notice has
			// never been marked, so it is shown under any rule.
			string strNoticeReadDateTimeTicks = PlayerPrefs.GetString(notice.noticeId, null);
			if (null == strNoticeReadDateTimeTicks || string.IsNullOrEmpty(strNoticeReadDateTimeTicks))
				return true;
			
			if(notice.displayRule == NZInfodeskNotice.NZDisplayRule.Daily){
				// The mark holds DateTime.Now ticks written by WriteNoticeRead. A Daily notice is
				// hidden only if that local calendar date is today; for example, a mark from
				// yesterday evening lets it show again.
				DateTime readDate = new DateTime(Convert.ToInt64(strNoticeReadDateTimeTicks));
				DateTime curDate = DateTime.Today;
				
				if((readDate.Day == curDate.Day) && (readDate.Month == curDate.Month) && (readDate.Year == curDate.Year))
				{
					KGDebug.Debug("ReadDate is same as Today. No need to show notice");
					return false;
				}
			} else if (notice.displayRule == NZInfodeskNotice.NZDisplayRule.Once){
				// A Once notice stays hidden for good once any mark exists; Always falls through
				// and is shown.
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Stamps each notice's id with the current local time in ticks, which ShouldPresentNotice
		/// later compares by date.
		/// </summary>
		internal void WriteNoticeRead(List<NZInfodeskNotice> noticeInfos){
			foreach(NZInfodeskNotice noticeInfo in noticeInfos)
				PlayerPrefs.SetString(noticeInfo.noticeId, DateTime.Now.Ticks.ToString());	
		}
		
		/// <summary>
		/// NoNeedToUpdate and UpdateRequired pass straight through. Only UpdateRecommended can be
		/// downgraded, and only by a mark set today for the same verRecent; a new version string
		/// has no mark and is shown again.
		/// </summary>
		internal NZInfodeskAppUpdateStatus ShouldPresentUpdate(NZInfodeskAppUpdateStatus updateStatus, string verRecent) {	
			if(updateStatus == NZInfodeskAppUpdateStatus.NoNeedToUpdate)
				return NZInfodeskAppUpdateStatus.NoNeedToUpdate;
			else if(updateStatus == NZInfodeskAppUpdateStatus.UpdateRequired)
				return NZInfodeskAppUpdateStatus.UpdateRequired;
			
			//UpdateRecommended case
			if(updateStatus == NZInfodeskAppUpdateStatus.UpdateRecommended) {
				// Like notice marks, the key is the version string itself, holding DateTime.Now
				// ticks from WriteUpdateRead.
				string strDateTimeTicks = PlayerPrefs.GetString(verRecent, null);
				if (null == strDateTimeTicks || string.IsNullOrEmpty(strDateTimeTicks))
					return NZInfodeskAppUpdateStatus.UpdateRecommended;
					
				DateTime readDate = new DateTime(Convert.ToInt64(strDateTimeTicks));
				DateTime curDate = DateTime.Today;
				
				if((readDate.Day == curDate.Day) && (readDate.Month == curDate.Month) && (readDate.Year == curDate.Year))
				{
					KGDebug.Debug("ReadDate is same as Today. No need to show update");
					return NZInfodeskAppUpdateStatus.NoNeedToUpdate;
				}

				return NZInfodeskAppUpdateStatus.UpdateRecommended;
			}
			
			return NZInfodeskAppUpdateStatus.NoNeedToUpdate;
		}
		
		/// <summary>
		/// Writing this mark hides a recommended update for verRecent for the rest of the local
		/// day.
		/// </summary>
		internal void WriteUpdateRead(string verRecent){
			PlayerPrefs.SetString(verRecent, DateTime.Now.Ticks.ToString());
		}
		#endregion

		#region register Allow Patcher
		/// <summary>
		/// Sends a whitelist registration with NZCore's auth data and the given device nickname.
		/// The result is logged as debug or error depending on success.
		/// </summary>
		public static void RegisterWhitelist(string deviceNickname, Action<NZResult> callback)
		{
			NZSessionRequest request = NZSessionRequest.registerWhitelistRequest(NZCore.instance.authData, deviceNickname);
			
			NZCore.instance.SendRequest (request, (result, content) => {
				try {
					if (result.isSuccess) {
						KGDebug.Debug("NZInfodesk::RegisterWhitelist result : " + result.ToString());
					} else {
						KGDebug.Error("NZInfodesk::RegisterWhitelist result : " + result.ToString());
					}
				} catch(Exception e) {
				    KGDebug.Exception(e);
				    // If logging throws, the result is replaced by code 4001 carrying the
				    // exception text, so the callback still receives a result.
				    result = new NZResult (4001, e.ToString());
				}
				
				// The callback is optional and receives the result whether or not the request
				// succeeded.
				if(null != callback) {
					callback (result);
				}
			});
		}

		#endregion
	}
}
