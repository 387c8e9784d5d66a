/*
 * KGPlayer is a keyed view over a server player record, and its static loaders fetch such records
 * and turn them into players. LoadFriendPlayers picks a branch by the account's identity provider,
 * gathers friend profiles from that provider, and sends their non-empty user ids through
 * LoadPlayersWithIdpIds. It then attaches the matching profile to each returned record before
 * wrapping it. LoadPlayers does the same for explicit player ids through LoadPlayersWithPlayerIds,
 * keyed by playerId, and both internal loaders stop before sending when the session is not
 * authorized or the id list is null or empty. Each friend player built is also stored in the
 * static idpIdFriendPlayerDic, which every caller shares.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Internal;
using Midavex.Impl.Obnenix;

namespace Midavex.Impl
{
    [Serializable]
    public class KGPlayer : NZObject<string, object>
    {
        public enum KGPlayerResultCode
        {
            PlayerPunishment = 461,
            PlayerUnregistered = 463,
        }

        /// <summary>
        /// Keys in the wrapped dictionary; "playerId" and "idpProfile" are the same strings the
        /// loaders below write into server records, and the server's "online" flag is copied under
        /// keyIsOnline.
        /// </summary>
        private static readonly string keyPlayerId = "playerId";
        private static readonly string keyIdpProfile = "idpProfile";
        private static readonly string keyLanguageCode = "lang";
        private static readonly string keyCustomProperty = "customProperty";
        private static readonly string keyIsOnline = "isOnline";
        
        public string playerId { get { return this.GetValueOrDefault(keyPlayerId, default(string)); } }
        /// <summary>
        /// The setter writes into the dictionary the player was built from, so anything else
        /// holding that dictionary sees the new profile.
        /// </summary>
        public KGIdpProfile idpProfile { get { return this.GetValueOrDefault(keyIdpProfile, default(KGIdpProfile)); } set { this[keyIdpProfile] = value; } }
        public string languageCode { get { return this.GetValueOrDefault(keyLanguageCode, default(string)); } }
        /// <summary>
        /// The default argument is a new empty dictionary created on every read; assign through the
        /// setter to store one.
        /// </summary>
        internal Dictionary<string, object> customProperty { get { return this.GetValueOrDefault(keyCustomProperty, new Dictionary<string, object>()); } set { this[keyCustomProperty] = value; } }
        /// <summary>
        /// false is the default passed for a missing value; the loaders set this from the server's
        /// separate "online" field.
        /// </summary>
        public bool isOnline { get { return this.GetValueOrDefault(keyIsOnline, false); } set { this[keyIsOnline] = value; } }

        /// <summary>
        /// Static cache keyed by identity-provider user id and shared by all callers;
        /// LoadFriendPlayers adds or overwrites one entry per returned friend, and nothing here
        /// removes entries. The public setter can replace the whole dictionary, and if null is
        /// assigned, the next friend load throws inside its try block and reports ClientException.
        /// </summary>
        public static Dictionary<string, KGPlayer> idpIdFriendPlayerDic
        {
            get
            {
                return _idpIdFriendPlayerDic;
            }
            set
            {
                _idpIdFriendPlayerDic = value;
            }
        }

        private static Dictionary<string, KGPlayer> _idpIdFriendPlayerDic = new Dictionary<string, KGPlayer>();

        /// <summary>
        /// The base constructor gives an empty player a fresh dictionary of its own.
        /// </summary>
        internal KGPlayer()
        {

        }

        /// <summary>
        /// Wraps dic itself rather than a copy, so later writes such as isOnline land in the
        /// caller's dictionary.
        /// </summary>
        internal KGPlayer(Dictionary<string, object> dic) : base(dic)
        {
        }

        public override string ToString()
        {
            // customProperty goes through KGJson so its contents print as JSON instead of the
            // dictionary's type name.
            return string.Format(
                    "<KGPlayer(playerId:{0}, idpProfile:{1}, customProperty:{2}, isOnline:{3})>", 
                    playerId, idpProfile, KGJson.ObjectToJson(customProperty), isOnline);
        }

        /// <summary>
        /// Returns null when the key is absent; a stored value that is not a string makes the cast
        /// throw InvalidCastException instead of returning null.
        /// </summary>
        public string GetCustomProperty(string key)
        {
            if (null == customProperty)
                return null;
            if (false == customProperty.ContainsKey(key))
                return null;
            return (string)customProperty[key];
        }


        /// <summary>
        /// Sends one lookup for the given provider user ids under the current account's idpCode and
        /// hands the raw response content to callback unchanged. Only logging runs inside the try,
        /// so result becomes ClientException only if logging itself throws.
        /// </summary>
        internal static void LoadPlayersWithIdpIds(List<string> idpIds, Action<NZResult, Dictionary<string, object>> callback)
        {
            // AssertCallback gets the condition, a failure result, null content and the callback;
            // a true return stops the method before any request is built.
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
                return;
            
            // A null or empty id list is turned away the same way, with result code 4000.
            if (NZCore.instance.AssertCallback(idpIds != null && idpIds.Count > 0, new NZResult( 4000, "idpIds is invalid"), null, callback))
                return;

            NZSessionRequest request = NZSessionRequest.LoadPlayersWithIdpIdsRequest(NZCore.instance.account.idpCode, idpIds);
            NZCore.instance.SendRequest(request, (NZResult result, Dictionary<string, object> content) => {
                try
                {
                    if(result.isSuccess)
                        KGDebug.Debug("KGPlayer::LoadPlayersWithIdpIds result : " + result);
                    else
                        KGDebug.Error("KGPlayer::LoadPlayersWithIdpIds result : " + result);
                }
                catch(System.Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                
                if (callback != null)
                    callback(result, content);
            });
        }
        
        /// <summary>
        /// Same flow as LoadPlayersWithIdpIds, but the request carries player ids and no provider
        /// code.
        /// </summary>
        internal static void LoadPlayersWithPlayerIds(List<string> playerIds, Action<NZResult, Dictionary<string, object>> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), null, callback))
                return;
            
            if (NZCore.instance.AssertCallback(playerIds != null && playerIds.Count > 0, new NZResult( 4000, "playerIds is invalid"), null, callback))
                return;

            NZSessionRequest request = NZSessionRequest.LoadPlayersRequest(playerIds);
            NZCore.instance.SendRequest(request, (NZResult result, Dictionary<string, object> content) => {
                try
                {
                    if(result.isSuccess)
                        KGDebug.Debug("KGPlayer::LoadPlayersWithPlayerIds result : " + result);
                    else
                        KGDebug.Error("KGPlayer::LoadPlayersWithPlayerIds result : " + result);
                }
                catch(System.Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                
                if (callback != null)
                    callback(result, content);
            });
        }

        /// <summary>
        /// Each path hands the callback a list except the unsupported-provider path, which passes
        /// null. A provider failure, or a friend list with no usable ids, yields the provider's own
        /// result and an empty list.
        /// </summary>
        [ResponseId("players")]
        public static void LoadFriendPlayers(Action<NZResult, List<KGPlayer>> callback)
        {
			
			KGDebug.Verbose ("KGPlayer::LoadFriendPlayers - " + NZCore.instance.account.idpCode);
            var idpCode = NZCore.instance.account.idpCode;
            // The KGIdpCode.Facebook branch and the KGIdpCode.Obnenix branch below run the same
            // steps; only the profile type and the source of the friend list differ.
            if (idpCode.Equals(KGIdpCode.Facebook))
            {
				
				KGDebug.Verbose ("IDPCode is Facebook!");
                KGFacebook.LoadFriendPlayers((NZResult result, List<KGFacebookProfile> facebookProfiles) => {
                    if( result.isSuccess){
						KGDebug.Verbose ("KGPlayer::LoadFriendPlayers - SUCCESS");
					
                        // Friends without a user id are skipped. Example: user ids "a", "" and "b"
                        // give idpIds ["a","b"]; a repeated id is added to idpIds twice, while
                        // facebookProfileDic keeps the last profile for it.
                        List<string> idpIds = new List<string>();
                        Dictionary<string, KGFacebookProfile> facebookProfileDic = new Dictionary<string, KGFacebookProfile>();

                        foreach (KGFacebookProfile profile in facebookProfiles)
                        {
                            string idpId = profile.userId;
                            if(!string.IsNullOrEmpty(idpId))
                            {
                                idpIds.Add(idpId);
                                facebookProfileDic[idpId] = profile;
                            }
                        }

                        // With no usable ids no request is sent, and the provider's successful
                        // result comes back with an empty list.
                        if(idpIds.Count == 0)
                        {
                            callback(result, new List<KGPlayer>());
                        }
                        else
                        {
                            LoadPlayersWithIdpIds(idpIds, (NZResult loadPlayerResult, Dictionary<string, object> content) => 
                            {
                                KGDebug.Verbose("KGPlayer::LoadPlayersWithIdpIds - " + loadPlayerResult);
                                List<KGPlayer> items = new List<KGPlayer>();
                                try
                                {
                                    if(loadPlayerResult.isSuccess)
                                    {
                                        if(content.ContainsKey("players"))
                                        {
                                            // The cast expects "players" as an object array of
                                            // dictionaries. Any other shape throws, is caught
                                            // below, and turns the result into ClientException,
                                            // with items holding whatever was added before the
                                            // throw.
                                            object[] contentObjects = (object[])content["players"];

                                            foreach (Dictionary<string, object> dicItem in contentObjects)
                                            {
                                                // A record without "idpId" or "playerId" throws
                                                // KeyNotFoundException, handled by the same catch.
                                                string idpId = System.Convert.ToString(dicItem["idpId"]);
                                                KGPlayer item = null;
                                                // The profile instance from the friend list is
                                                // mutated to carry the server playerId and then
                                                // stored in the record, so the returned player and
                                                // the cached profile share one object. A record
                                                // whose idpId matches no requested profile gets no
                                                // idpProfile.
                                                if(facebookProfileDic.ContainsKey(idpId))
                                                {
                                                    KGFacebookProfile idpProfile = facebookProfileDic[idpId];
                                                    string playerId = System.Convert.ToString(dicItem["playerId"]);
                                                    idpProfile["playerId"] = playerId;
                                                    dicItem["idpProfile"] = idpProfile;
                                                }
                                                // The player wraps dicItem itself, so setting
                                                // isOnline adds an "isOnline" key to the server
                                                // record beside "online".
                                                item = new KGPlayer(dicItem);
                                                if(dicItem.ContainsKey("online"))
                                                    item.isOnline = System.Convert.ToBoolean(dicItem["online"]);
                                                
                                                items.Add(item);
                                                // Overwrites any earlier cached player for the same
                                                // idpId, so the cache reflects the latest load.
                                                idpIdFriendPlayerDic[idpId] = item;
                                            }
                                        }
                                        
                                        KGDebug.Debug("KGPlayer::LoadPlayers result : " + loadPlayerResult);
                                    }
                                    else
                                        KGDebug.Error("KGPlayer::LoadPlayers result : " + loadPlayerResult);
                                }
                                catch(System.Exception e)
                                {
                                    KGDebug.Exception(e);
                                    loadPlayerResult = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                                }
                                
                                // Runs whether the load succeeded, failed or threw; on a failed
                                // load items is empty.
                                callback(loadPlayerResult, items);
                            });
                        }
                    }
                    else
                    {
						KGDebug.Verbose ("KGPlayer::LoadFriendPlayers - FAIL");
						callback(result, new List<KGPlayer>());
                    }
                });
            }
            else if(NZCore.instance.account.idpCode == KGIdpCode.Obnenix)
            {
                // Same steps as the branch above, with friend profiles taken from
                // KGObnenixProfile.LoadRegisteredFriendProfiles.
                KGObnenixProfile.LoadRegisteredFriendProfiles((NZResult result, int totalCount, List<KGObnenixProfile> obnenixProfiles) => {
                    if( result.isSuccess)
                    {
                        List<string> idpIds = new List<string>();
                        Dictionary<string, KGObnenixProfile> obnenixProfileDic = new Dictionary<string, KGObnenixProfile>();

                        foreach (KGObnenixProfile profile in obnenixProfiles)
                        {
                            string idpId = profile.userId;
                            if(!string.IsNullOrEmpty(idpId))
                            {
                                idpIds.Add(idpId);
                                obnenixProfileDic[idpId] = profile;
                            }
                        }

                        if(idpIds.Count == 0)
                        {
                            callback(result, new List<KGPlayer>());
                        }
                        else
                        {
                            LoadPlayersWithIdpIds(idpIds, (NZResult loadPlayerResult, Dictionary<string, object> content) => 
                            {
                                KGDebug.Verbose("KGPlayer::LoadPlayersWithIdpIds - " + loadPlayerResult);
                                List<KGPlayer> items = new List<KGPlayer>();
                                try
                                {
                                    if(loadPlayerResult.isSuccess)
                                    {
                                        if(content.ContainsKey("players"))
                                        {
                                            object[] contentObjects = (object[])content["players"];

                                            foreach (Dictionary<string, object> dicItem in contentObjects)
                                            {
                                                string idpId = System.Convert.ToString(dicItem["idpId"]);
                                                KGPlayer item = null;
                                                if(obnenixProfileDic.ContainsKey(idpId))
                                                {
                                                    KGObnenixProfile idpProfile = obnenixProfileDic[idpId];
                                                    string playerId = System.Convert.ToString(dicItem["playerId"]);
                                                    idpProfile["playerId"] = playerId;
                                                    dicItem["idpProfile"] = idpProfile;
                                                }
                                                item = new KGPlayer(dicItem);
                                                if(dicItem.ContainsKey("online"))
                                                    item.isOnline = System.Convert.ToBoolean(dicItem["online"]);
                                                
                                                items.Add(item);
                                                idpIdFriendPlayerDic[idpId] = item;
                                            }
                                        }
                                        
                                        KGDebug.Debug("KGPlayer::LoadPlayers result : " + loadPlayerResult);
                                    }
                                    else
                                        KGDebug.Error("KGPlayer::LoadPlayers result : " + loadPlayerResult);
                                }
                                catch(System.Exception e)
                                {
                                    KGDebug.Exception(e);
                                    loadPlayerResult = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                                }
                                
                                callback(loadPlayerResult, items);
                            });
                        }
                    }
                    else
                    {
                        callback(result, new List<KGPlayer>());
                    }
                });
            }
            else
            {
                // The only path here that passes null instead of a list, so callers must check
                // before iterating.
                callback(new NZResult(NZResult.NZResultCode.NotSupported, "idp not supported for this API"), null);
            }
        }

        /// <summary>
        /// Builds a map from playerId to player; when two records share a playerId, the later one
        /// wins. No provider profile is attached here, so idpProfile is whatever the server record
        /// holds.
        /// </summary>
        [ResponseId("players")]
        public static void LoadPlayers(List<string> playerIds, Action<NZResult, Dictionary<string, KGPlayer> > callback)
        {
            LoadPlayersWithPlayerIds(playerIds, (NZResult loadPlayerResult, Dictionary<string, object> content) => 
            {
                Dictionary<string, KGPlayer> items = new Dictionary<string, KGPlayer>();
                try
                {
                    if(loadPlayerResult.isSuccess)
                    {
                        if(content.ContainsKey("players"))
                        {
                            // Same shape rule as in LoadFriendPlayers: a wrong type or a missing
                            // "playerId" throws, is caught, and leaves items partly filled with
                            // ClientException as the result.
                            object[] contentObjects = (object[])content["players"];

                            foreach (Dictionary<string, object> dicItem in contentObjects)
                            {
                                string playerId = System.Convert.ToString(dicItem["playerId"]);
                                KGPlayer item = new KGPlayer(dicItem);
                                if(dicItem.ContainsKey("online"))
                                    item.isOnline = System.Convert.ToBoolean(dicItem["online"]);
                                items[playerId] = item;
                            }
                        }
                        
                        KGDebug.Debug("KGPlayer::LoadPlayers result : " + loadPlayerResult);
                    }
                    else
                        KGDebug.Error("KGPlayer::LoadPlayers result : " + loadPlayerResult);
                }
                catch(System.Exception e)
                {
                    KGDebug.Exception(e);
                    loadPlayerResult = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                
                callback(loadPlayerResult, items);
            });
        }
    }
}
