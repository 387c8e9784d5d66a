/*
 * Represents the signed-in player, whose single instance comes from NZCore through currentPlayer.
 * The save methods send custom properties to the server. On success they merge the sent pairs into
 * currentPlayer's customProperty, so later reads see the new values without a reload.
 */
using System;
using System.Collections.Generic;
using Midavex.Impl.Internal;
using Midavex.Base;

namespace Midavex.Impl {
	[Serializable]
	public sealed class KGLocalPlayer : KGPlayer {
		private static readonly string keyMemberKey = "memberKey";
		[ResponseId("player")]
		public static KGLocalPlayer currentPlayer {
			get {
				return NZCore.instance.localPlayer;
			}
		}

		public string memberKey {
			get {
				// Null when the player dictionary has no memberKey entry.
				return this.GetValueOrDefault (keyMemberKey, (string)null);

			}
		}

		public KGLocalPlayer() {
		}

		public KGLocalPlayer(Dictionary<string, object> dic) : base(dic) {
		}

		public override string ToString ()
		{
			return string.Format ("<KGLocalPlayer(playerId:{0}, idpProfile:{1}, customProperty:{2}, memberKey:{3}, isOnline:{4})>", playerId, idpProfile, KGJson.ObjectToJson (customProperty), memberKey, isOnline);
		}

		/// <summary>
		/// Rejects a null or empty key or value with 4000 (CommonInvalidParameter), then saves the
		/// pair as a one-entry dictionary through SaveCustomProperties, which checks authorization
		/// again.
		/// </summary>
		public void SaveCustomProperty (string key, string value, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(key), new NZResult (4000, "key is invalid"), callback))
				return;

			if (NZCore.instance.AssertCallback(!string.IsNullOrEmpty(value), new NZResult (4000, "value is invalid"), callback))
				return;

			Dictionary<string, string> tmp = new Dictionary<string, string> ();
			tmp.Add (key, value);

			SaveCustomProperties (tmp, callback);
		}

		public void SaveCustomProperties (Dictionary<string, string> properties, Action<NZResult> callback)
		{
			if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult (3002), callback))
				return;

			if (NZCore.instance.AssertCallback(properties != null, new NZResult (4000, "customProperties is invalid"), callback))
				return;

			NZSessionRequest req = NZSessionRequest.SaveCustomPropertiesRequest (NZCore.instance.authData, properties);
			NZCore.instance.SendRequest (req, (result, content) => {
				try {
					if (result.isSuccess) {
						// A new dictionary is built and assigned instead of editing the existing
						// one. For an existing {a:"1"} and a saved {a:"2", b:"3"}, the result is
						// {a:"2", b:"3"}.
						Dictionary<string, object> newCustomProperty = null;

						if (currentPlayer.customProperty != null)  {
							newCustomProperty = new Dictionary<string, object> (currentPlayer.customProperty);
						} else {
							newCustomProperty = new Dictionary<string, object> ();
						}

						foreach (KeyValuePair<string, string> entry in properties) {
							if (newCustomProperty.ContainsKey (entry.Key))
								newCustomProperty.Remove (entry.Key);

							newCustomProperty.Add (entry.Key, entry.Value);
						}

						// The merge goes to currentPlayer, whichever instance this method was
						// called on.
						currentPlayer.customProperty = newCustomProperty;

						KGDebug.Debug ("NZLocalPlayer::SaveCustomProperties result : " + result.ToString ());
					} else {
						KGDebug.Error ("NZLocalPlayer::SaveCustomProperties result : " + result.ToString ());
					}
				} catch (Exception e) {
					KGDebug.Exception (e);
					// 4001 is the ClientException code; the server's result is replaced by the
					// exception text.
					result = new NZResult (4001, e.ToString ());
				}

				if (callback != null)
					callback (result);
			});
		}
	}
}
