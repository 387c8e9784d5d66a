/*
 * Represents a promotion as a string-keyed dictionary held by the NZObject base. Its read-only
 * properties look up fixed keys, passing a default to GetValueOrDefault. The static methods send
 * session requests through NZCore.instance.SendRequest and hand the outcome to a caller-supplied
 * callback: LoadPromotions builds a list of KGPromotion, LoadEndingPromotion builds a single
 * NZPromotion, and Apply reports only the result. In each response handler, an exception is logged
 * and the result is replaced with a ClientException result before the callback runs.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Internal;

namespace Midavex.Impl
{
    public sealed class KGPromotion : NZObject<string, object> 
    {
        /// <summary>
        /// 프로모션 종류
        /// </summary>
        public enum KGPromotionType
        {
            /// <summary>
            /// 노출 중
            /// </summary>
            Starting,

            /// <summary>
            /// LoadPromotions rejects this value with CommonInvalidParameter; only Starting and
            /// Hidden pass its check.
            /// </summary>
            Ending,

            /// <summary>
            /// Selecting this value makes LoadPromotions build its request with promotionEnded set
            /// to true.
            /// </summary>
            Hidden
        }

        /// <summary>
        /// 프로모션 보상 타입
        /// </summary>
        public enum KGPromotionApplyType
        {
            /// <summary>
            /// 닫기
            /// </summary>
            None = 0,
            /// <summary>
            /// 클릭
            /// </summary>
            Click = 1,
            /// <summary>
            /// 노출
            /// </summary>
            Show = 2
        }

        /// <summary>
        /// These are the dictionary keys read by the properties below. The portrait and landscape
        /// properties read the vertical and horizontal image keys respectively.
        /// </summary>
        private static readonly string keySequence = "seq";
        private static readonly string keyName = "name";
        private static readonly string keyBeginTime = "beginTime";
        private static readonly string keyEndTime = "endTime";
        private static readonly string keyLinkUrl = "linkUrl";
        private static readonly string keyPortraitImageUrl = "verticalImageUrl";
        private static readonly string keyLandscapeImageUrl = "horizontalImageUrl";
        private static readonly string keyApplyType = "applyType";

        /// <summary>
        /// 프로모션 순서
        /// </summary>
        public int sequence
        {
            get
            {
                // -1 is the fallback for sequence and for both time properties. The string
                // properties fall back to null, and applyType falls back to None.
                return this.GetValueOrDefault<int>(keySequence, -1);
            }
        }

        /// <summary>
        /// 프로모션 이름
        /// </summary>
        public string name
        {
            get
            {
                return this.GetValueOrDefault<string>(keyName, null);
            }
        }

        /// <summary>
        /// 프로모션 시작 시간
        /// </summary>
        public long beginTime
        {
            get
            {
                return this.GetValueOrDefault<long>(keyBeginTime, -1);
            }
        }

        /// <summary>
        /// 프로모션 끝 시간
        /// </summary>
        public long endTime
        {
            get
            {
                return this.GetValueOrDefault<long>(keyEndTime, -1);
            }
        }

        /// <summary>
        /// 프로모션 링크 URL
        /// </summary>
        public string linkUrl
        {
            get
            {
                return this.GetValueOrDefault<string>(keyLinkUrl, null);
            }
        }

        /// <summary>
        /// 프로모션 세로형 이미지 URL
        /// </summary>
        public string portraitImageUrl
        {
            get
            {
                return this.GetValueOrDefault<string>(keyPortraitImageUrl, null);
            }
        }

        /// <summary>
        /// 프로모션 가로형 이미지 URL
        /// </summary>
        public string landscapeImageUrl
        {
            get
            {
                return this.GetValueOrDefault<string>(keyLandscapeImageUrl, null);
            }
        }

        /// <summary>
        /// 프로모션 보상 타입
        /// </summary>        
        /// <remarks>
        /// <see cref="KGPromotionApplyType"/>
        /// </remarks>
        public KGPromotionApplyType applyType
        {
            get
            {
                return this.GetValueOrDefault<KGPromotionApplyType>(keyApplyType, KGPromotionApplyType.None);
            }
        }

        /// <summary>
        /// The callback receives a null list when the request fails. It receives an empty list when
        /// a successful response has no promotions key or holds a null array there.
        /// </summary>
        public static void LoadPromotions(KGPromotionType promotionType, Action<NZResult, List<KGPromotion>> callback)
        {
            // Each AssertCallback guard ends the method before any request is sent when it returns
            // true. Authorization is checked first, so an unauthorized call with Ending reports
            // CommonUnauthorized rather than the parameter error.
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResultCode.CommonUnauthorized), null, callback))
                return;

            if (NZCore.instance.AssertCallback(
                (promotionType == KGPromotionType.Starting || promotionType == KGPromotionType.Hidden),
                new NZResult(NZResultCode.CommonInvalidParameter, "type should be Starting or Hidden."), null, callback))
                return;

            // Starting gives false and Hidden gives true; Ending never reaches this line.
            bool promotionEnded = promotionType == KGPromotionType.Hidden;

            NZSessionRequest request = NZSessionRequest.LoadPromotionsRequest(promotionEnded);

            NZCore.instance.SendRequest(request, (result, content) =>
            {
                List<KGPromotion> promotions = null;
                try 
                {
                    if (result.isSuccess)
                    {  
                        promotions = new List<KGPromotion>();
                        if (content.ContainsKey("promotions"))
                        {
                            // This cast throws if the value is not an object array, and the
                            // foreach below casts each element to Dictionary<string, object>.
                            // Either failure lands in the catch after the list already exists, so
                            // the callback gets the ClientException result together with whatever
                            // items were added before the failure.
                            object[] promotionsContent = (object[])content["promotions"];

                            if (promotionsContent != null)
                            {   
                                foreach (Dictionary<string, object> promotionDic in promotionsContent)
                                {
                                    promotions.Add(new KGPromotion(promotionDic));
                                }
                            }
                        }

                        KGDebug.Debug("KGPromotion::LoadPromotions result : " + result);
                    }
                    else
                    {
                        KGDebug.Error("KGPromotion::LoadPromotions result : " + result);
                    }
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);

                    // Replacing the result means the callback sees a failure even when the request
                    // itself succeeded.
                    result = new NZResult(NZResultCode.ClientException, e.ToString());
                }

                // This call runs outside the try, so an exception thrown by the callback is not
                // caught here.
                if (callback != null)
                    callback(result, promotions);
            });
        }
        
        [ResponseId("promotion")]
        public static void LoadEndingPromotion(Action<NZResult, NZPromotion> callback)
        {
            NZSessionRequest request = NZSessionRequest.LoadEndingPromotionRequest();

            NZCore.instance.SendRequest(request, (result, content) =>
            {
                // This value stays null when the request fails, when the promotion key is missing
                // or null, or when the cast to a dictionary throws.
                NZPromotion endingPromotion = null;
                try
                {
                    if (result.isSuccess)
                    {
                        if (content.ContainsKey("promotion"))
                        {
                            Dictionary<string, object> promotionDic = (Dictionary<string, object>)content["promotion"];
                            if (promotionDic != null)
                                endingPromotion = new NZPromotion(promotionDic);
                        }

                        KGDebug.Debug("KGPromotion::LoadEndingPromotion result : " + result);
                    }
                    else
                    {
                        KGDebug.Error("KGPromotion::LoadEndingPromotion result : " + result);
                    }
                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);

                    result = new NZResult(NZResultCode.ClientException, e.ToString());
                }
                
                if (callback != null)
                    callback(result, endingPromotion);
            });
        }

        public static void Apply(int sequence, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResultCode.CommonUnauthorized), callback))
                return;

            NZSessionRequest request = NZSessionRequest.ApplyRequest(sequence);
            // The response content is ignored; only the result, or a ClientException result,
            // reaches the callback.
            NZCore.instance.SendRequest(request, (result, content) =>
            {
                try
                {
                    if (result.isSuccess)
                        KGDebug.Debug("KGPromotion::Apply result : " + result);
                    else
                        KGDebug.Error("KGPromotion::Apply result : " + result);

                }
                catch (Exception e)
                {
                    KGDebug.Exception(e);

                    result = new NZResult(NZResultCode.ClientException, e.ToString());
                }

                if (callback != null)
                    callback(result);
            });
        }
        
        /// <summary>
        /// The dictionary from the server response is handed to the NZObject base, and
        /// LoadPromotions builds each list entry through this constructor.
        /// </summary>
        public KGPromotion(Dictionary<string, object> dic) : base(dic)
        {
        }
    }
}
