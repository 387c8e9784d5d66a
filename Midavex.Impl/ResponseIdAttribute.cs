/*
 * An attribute that holds one to four response key names, stored in id in constructor order;
 * NZPromotion tags its loaders with the key each one reads from the response.
 */
using System;

namespace Midavex.Impl
{
    public class ResponseIdAttribute : Attribute
    {
        public string[] id { get; set; }

        public ResponseIdAttribute(string key1)
        {
            id = new[] { key1 };
        }


        public ResponseIdAttribute(string key1, string key2)
        {
            id = new[] { key1, key2 };
        }

        public ResponseIdAttribute(string key1, string key2, string key3)
        {
            id = new[] { key1, key2, key3 };
        }

        public ResponseIdAttribute(string key1, string key2, string key3, string key4)
        {
            id = new[] { key1, key2, key3, key4 };
        }
    }
}
