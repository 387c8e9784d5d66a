/*
 * Read-only view of a store product held in a key/value dictionary. Each property looks up one
 * fixed key through the base class's GetValueOrDefault and passes an empty string or 0 as the
 * fallback, so a missing field gives a default instead of null.
 */
using System.Collections.Generic;
using MidaVex.Core;

namespace MidaVex.API
{
    public sealed class MILATRAMarketProduct : MILATRAObject
    {
        private static readonly string keyProductId = "productId";
        private static readonly string keyTitle = "title";
        private static readonly string keyDetail = "detail"; 
        private static readonly string keyPrice = "price";
        private static readonly string keyCurrencyCode = "currencyCode";
        private static readonly string keyDisplayPrice = "displayPrice";
        
        internal MILATRAMarketProduct(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }
        
        public string ProductId { get => GetValueOrDefault(keyProductId, string.Empty); }

        public string Title { get => GetValueOrDefault(keyTitle, string.Empty); }

        public string Detail { get => GetValueOrDefault(keyDetail, string.Empty); }

        /// <summary>
        /// Price is the raw numeric amount as a long, kept apart from DisplayPrice, which is an
        /// already formatted string.
        /// </summary>
        public long Price { get => GetValueOrDefault(keyPrice, 0L); }

        /**
         * iOS는 화폐를 구분하지 않고, Android만 화폐코드를 넘겨준다.
         */
        public string CurrencyCode { get => GetValueOrDefault(keyCurrencyCode, string.Empty); }

        /**
         * 디바이스의 화폐코드에 맞춰 변환된 가격
         * iOS : SKProduct
         * Android : skuDetails.price
         */
        public string DisplayPrice { get => GetValueOrDefault(keyDisplayPrice, string.Empty); }

        /// <summary>
        /// Puts every field on one line for logging; a missing field shows its fallback, for
        /// example price:0.
        /// </summary>
        public override string ToString() => $"<MILATRAMarketProduct(productId:{ProductId}, title:{Title}, detail:{Detail}, price:{Price}, currencyCode:{CurrencyCode}, displayPrice:{DisplayPrice})>";
    }
}
