/*
 * Models a server promotion as a dictionary wrapper, with static loaders and a per-instance apply
 * call. LoadPromotions and LoadEndingPromotion send session requests and turn the response's
 * "promotions" list or "promotion" object into NZPromotion instances; Apply posts the instance's
 * sequence back. Each network method logs the outcome, turns any exception in its handler into a
 * ClientException result, and then invokes the callback, which may be null.
 */
using Midavex.Impl.Internal;
using System;
using System.Collections.Generic;
using KGDebug = Midavex.Base.KGDebug;

namespace Midavex.Impl
{
    public sealed class NZPromotion : NZObject<string, object>
    {
        private static readonly string keySequence = "seq";
        private static readonly string keyName = "name";
        private static readonly string keyBeginTime = "beginTime";
        private static readonly string keyEndTime = "endTime";
        private static readonly string keyLinkUrl = "linkUrl";
        private static readonly string keyPortraitImageUrl = "verticalImageUrl";
        private static readonly string keyLandscapeImageUrl = "horizontalImageUrl";
        private static readonly string keyApplyType = "applyType";

        private static readonly string keyApplyTypeShow = "SHOW";
        private static readonly string keyApplyTypeClick = "CLICK";
        private static readonly string keyApplyTypeNone = "NONE";

        public enum NZPromotionApplyType
        {
            None,
            Click,
            Show
        }

        /// <summary>
        /// LoadPromotions serves Starting and Hidden; it rejects Ending, which has its own loader,
        /// LoadEndingPromotion.
        /// </summary>
        public enum NZPromotionType
        {
            Starting,
            Ending,
            Hidden
        }

        public int sequence
        {
            // Absent fields read as -1 here and in the time properties, so -1 means "not
            // supplied".
            get { return this.GetValueOrDefault(keySequence, -1); }
        }

        public string name
        {
            get { return this.GetValueOrDefault(keyName, (string)null); }
        }

        public long beginTime
        {
            get { return this.GetValueOrDefault(keyBeginTime, -1L); }
        }

        public long endTime
        {
            get { return this.GetValueOrDefault(keyEndTime, -1L); }
        }

        public string linkUrl
        {
            get { return this.GetValueOrDefault(keyLinkUrl, (string)null); }
        }

        public string portraitImageUrl
        {
            get { return this.GetValueOrDefault(keyPortraitImageUrl, (string)null); }
        }

        public string landscapeImageUrl
        {
            get { return this.GetValueOrDefault(keyLandscapeImageUrl, (string)null); }
        }

        public NZPromotionApplyType applyType
        {
            // A missing applyType key reads as None.
            get { return this.GetValueOrDefault(keyApplyType, NZPromotionApplyType.None); }
        }

        /// <summary>
        /// The attribute records the response key that this method reads its list from.
        /// </summary>
        [ResponseId("promotions")]
        public static void LoadPromotions(NZPromotionType promotionType, Action<NZResult, List<NZPromotion>> callback)
        {
            if (NZCore.instance.AssertCallback(
                    NZCore.instance.isAuthorized,
                    new NZResult(NZResult.NZResultCode.NotAuthorized),
                    null, callback))
                return;

            if (NZCore.instance.AssertCallback(
                    promotionType == NZPromotionType.Starting ||
                    promotionType == NZPromotionType.Hidden,
                    new NZResult(NZResult.NZResultCode.InvalidParameter, "type should be Starting or Hidden."),
                    null, callback))
                return;

            // Hidden maps to true and Starting to false, since Ending was already rejected.
            bool hidden = promotionType == NZPromotionType.Hidden;
            var request = NZSessionRequest.LoadPromotionsRequest(hidden);
            NZCore.instance.SendRequest(request, (result, content) =>
            {
                // ret stays null on a failed result, so a null list signals failure, while a
                // successful result always comes with a list, possibly empty.
                List<NZPromotion> ret = null;
                try
                {
                    if (result.isSuccess)
                    {
                        ret = new List<NZPromotion>();


                        // A missing "promotions" key or an empty list leaves ret empty. The count
                        // check casts to List<object>, so a value of another type throws and is
                        // reported as ClientException.
                        if (content.ContainsKey("promotions") && ((List<object>)content["promotions"]).Count > 0)
                        {
                            var list = (List<Object>)content["promotions"];
                            // The foreach casts each element to a dictionary; a non-dictionary
                            // element throws midway, so the callback receives ClientException
                            // together with the promotions added before it.
                            if (list != null) foreach (Dictionary<string, object> dic in list)
                                {
                                    ret.Add(new NZPromotion(dic));
                                }
                        }
                        KGDebug.Debug("NZPromotion::LoadPromotions result : " + result.ToString());
                    }
                    else
                    {
                        KGDebug.Error("NZPromotion::LoadPromotions result : " + result.ToString());
                    }
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    // The original server result is discarded; callers see ClientException with
                    // the exception text.
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result, ret);
            });
        }

        /// <summary>
        /// Names "promotion" as the response key read below.
        /// </summary>
        [ResponseId("promotion")]
        public static void LoadEndingPromotion(Action<NZResult, NZPromotion> callback)
        {
            var request = NZSessionRequest.LoadEndingPromotionRequest();
            NZCore.instance.SendRequest(request, (result, content) =>
            {
                NZPromotion ret = null;
                try
                {
                    if (result.isSuccess)
                    {
                        // With no "promotion" key, or with a null value, the call still succeeds
                        // with a null promotion, so callers must check ret even when isSuccess is
                        // true.
                        if (content.ContainsKey("promotion"))
                        {
                            // A value that isn't a dictionary throws InvalidCastException here and
                            // becomes a ClientException result.
                            var dic = (Dictionary<string, object>)content["promotion"];
                            if (dic != null)
                                ret = new NZPromotion(dic);
                        }

                        KGDebug.Debug("NZPromotion::LoadEndingPromotion result : " + result.ToString());
                    }
                    else
                    {
                        KGDebug.Error("NZPromotion::LoadEndingPromotion result : " + result.ToString());
                    }
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result, ret);
            });
        }

        public void Apply(Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback))
                return;

            // sequence reads -1 when the instance lacks a "seq" field, and that value is sent
            // unchanged.
            var request = NZSessionRequest.ApplyRequest(sequence);
            NZCore.instance.SendRequest(request, (result, content) =>
            {
                try
                {
                    if (result.isSuccess)
                        KGDebug.Debug("NZPromotion::Apply result : " + result.ToString());
                    else
                        KGDebug.Error("NZPromotion::Apply result : " + result.ToString());
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);
                    result = new NZResult(NZResult.NZResultCode.ClientException, e.ToString());
                }
                if (callback != null)
                    callback(result);
            });
        }

        /// <summary>
        /// Public, unlike KGItem's constructor, so callers can build a promotion from their own
        /// dictionary.
        /// </summary>
        public NZPromotion(Dictionary<string, object> dic) : base(dic)
        {

        }
    }
}
