using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl;
using Midavex.Internal;
using Midavex.SDK.Internal;
using KGJson = Midavex.Base.KGJson;
using System;
using System.Collections.Generic;
using UnityEngine;

using Logger = Midavex.Internal.Logger;
using NZLocalPlayer = Midavex.Impl.KGLocalPlayer;
using NZException = Midavex.Impl.NZException;
using NZResult = Midavex.Impl.NZResult;

namespace Midavex.SDK
{
    /// <summary>
    /// Sealed subclass of KGPlayer whose data lives in the inherited dictionary. The only key it
    /// adds is memberKey.
    /// </summary>
    [Serializable]
    public sealed class KGLocalPlayer : KGPlayer
    {
        private static readonly string keyMemberKey = "memberKey";

        /// <summary>
        /// Each read sends a new RequestGet and wraps the reply in a new instance. A null reply
        /// yields null rather than an empty player. Unlike the save methods, this getter has no
        /// platform branch.
        /// </summary>
        public static KGLocalPlayer currentPlayer
        {
            get
            {
                Dictionary<string, object> dict = InterfaceBroker.RequestGet<Dictionary<string, object>>("Zinny://LocalPlayer.getCurrentPlayer");
                if (dict == null)
                    return null;
                return new KGLocalPlayer(dict);
            }
        }

        public string memberKey
        {
            get
            {
                // Returns null when the dictionary has no memberKey entry.
                return this.GetValueOrDefault(keyMemberKey, (string)null);
            }
        }

        internal KGLocalPlayer()
        {

        }

        internal KGLocalPlayer(Dictionary<string, object> dic) : base(dic)
        {

        }

        public override string ToString()
        {
            // customProperty is rendered through KGJson, so its entries appear in full instead of
            // as the dictionary's type name.
            return String.Format("<KGLocalPlayer(playerId:{0}, idpProfile:{1}, customProperty:{2}, memberKey:{3}, isOnline:{4})>", playerId, idpProfile, KGJson.ObjectToJson(this.customProperty), memberKey, isOnline);
        }

        private KGFuture<KGResult> _SaveCustomProperty(string key, string val, Action<KGResult> callback)
        {
            using(new Logger())
            {
                // On this route the Impl player does the save and the local customProperty is not
                // updated. callback is called without a null check, so every caller must pass a
                // non-null one, as SaveCustomProperty does.
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    KGFuture<KGResult> task = new KGFuture<KGResult>();
                    NZLocalPlayer.currentPlayer.SaveCustomProperty(key, val, (NZResult result) => {
                        KGResult r = new KGResult(result);
                        callback(r);
                        // If callback throws, Produce is never reached and the future stays empty.
                        task.Produce(r);
                    });
                    return task;
                }


                return InterfaceBroker.RequestAsync("Zinny://LocalPlayer.saveCustomProperty", () => {
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("key", key);
                    dic.Add("value", val);
                    return dic;
                }, (KGResult result) =>
                {
                    // The local copy is written only on success. For example, saving ("level","3")
                    // with a failing result keeps the old "level" value.
                    if (result.code == KGResultCode.Success)
                        this.customProperty[key] = val;

                    if (callback != null)
                        callback(result);
                });


            }
        }

        /**
         * Writes a key-value pair into current `KGPlayer`. The stored key-value pair can be read via `KGPlayer.currentPlayer`.
         *
         * @param key Required. Property's key.
         * @param val Required. Property's value.
         * @param callback Optional. Callback action. This action can be null.
         */
        public void SaveCustomProperty(string key, string val, KGResultCallback callback)
        {
            // The returned future is dropped, so the caller gets the result only through callback.
            // This lambda skips a null callback.
            _SaveCustomProperty(key, val, (KGResult x)  => {
                if (callback != null)
                    callback(x);
            });
        }

        private KGFuture<KGResult> _SaveCustomProperties(Dictionary<string, string> properties, Action<KGResult> callback)
        {
            using(new Logger())
            {
                // Same platform split as _SaveCustomProperty. On this route the local
                // customProperty is not touched.
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    KGFuture<KGResult> task = new KGFuture<KGResult>();
                    NZLocalPlayer.currentPlayer.SaveCustomProperties(properties, (NZResult result) => {
                        KGResult r = new KGResult(result);
                        callback(r);
                        task.Produce(r);
                    });
                    return task;
                }


                return InterfaceBroker.RequestAsync("Zinny://LocalPlayer.saveCustomProperties", () =>
                {
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    // The payload holds a reference to the caller's dictionary. The success
                    // handler iterates that same dictionary when the reply comes, so changing it
                    // in between changes what gets mirrored locally.
                    dic.Add("properties", properties);
                    return dic;
                }, (KGResult result) =>
                {
                    if (result.code == KGResultCode.Success)
                    {
                        // On success every pair overwrites or adds its key in customProperty. On
                        // failure none is copied, so the local copy is never partly updated.
                        foreach (KeyValuePair<string, string> each in properties)
                        {
                            this.customProperty[each.Key] = each.Value;
                        }
                    }

                    if (callback != null)
                        callback(result);
                });
                
            }
        }

        /**
         * Writes one or multiple key-value pairs into current `KGPlayer`. The stored key-value pairs can be read via `KGPlayer.currentPlayer`.
         *
         * @param properties Required. Key-value pairs.
         */
        public void SaveCustomProperties(Dictionary<string, string> properties, KGResultCallback callback)
        {
            // Same adapter as SaveCustomProperty: it discards the future and skips a null
            // callback.
            _SaveCustomProperties(properties, (KGResult x) => {
                if (callback != null)
                    callback(x);
            });
        }
    }
}
