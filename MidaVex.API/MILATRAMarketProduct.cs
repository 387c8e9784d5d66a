/*
 * Wraps a string-keyed dictionary that describes a market product and exposes its entries as typed
 * read-only properties. Each property reads one fixed key through the base class's
 * GetValueOrDefault and passes an empty string, or zero for the price, as the default.
 */
using System.Collections.Generic;

namespace MidaVex.API
{
    public sealed class MILATRAMarketProduct : MILATRAObject
    {
        /// <summary>
        /// Internal, so instances are built only inside this assembly from a dictionary handed
        /// straight to the base class.
        /// </summary>
        internal MILATRAMarketProduct(Dictionary<string, object> dictionary) : base(dictionary) { }

        private static readonly string keyProductId = "productId";
        public string ProductId => GetValueOrDefault<string>(keyProductId, string.Empty);
        
        private static readonly string keyTitle = "title";
        public string Title => GetValueOrDefault<string>(keyTitle, string.Empty);
        
        private static readonly string keyDetail = "detail";
        public string Detail => GetValueOrDefault<string>(keyDetail, string.Empty);
        
        private static readonly string keyPrice = "price";
        /// <summary>
        /// Price is read as a long, while DisplayPrice below is kept as a separate string.
        /// </summary>
        public long Price => GetValueOrDefault<long>(keyPrice, 0);
        
        private static readonly string keyCurrencyCode = "currencyCode";
        public string CurrencyCode => GetValueOrDefault<string>(keyCurrencyCode, string.Empty);
        
        private static readonly string keyDisplayPrice = "displayPrice";
        public string DisplayPrice => GetValueOrDefault<string>(keyDisplayPrice, string.Empty);
        
        private static readonly string keyType = "type";
        public string Type => GetValueOrDefault<string>(keyType, string.Empty);

        /// <summary>
        /// Type is not included in this text form.
        /// </summary>
        public override string ToString() =>
            $"<MILATRAMarketProduct(productId:{ProductId}, title:{Title}, detail:{Detail}, price:{Price}, currencyCode:{CurrencyCode}, displayPrice:{DisplayPrice})>";
    }
}
