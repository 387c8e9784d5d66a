/*
 * Formats a list as "[a,b]" and a dictionary as "{"k":v}" using each element's ToString; a null
 * collection gives an empty string and an empty one gives "[]" or "{}".
 */
using System.Collections.Generic;

namespace Midavex.Impl.Common
{
    class NZString
    {
        public static string GetStringFromList<T>(List<T> fromList)
        {
            if (fromList == null)
                return "";

            string result = "";

            foreach (T item in fromList)
            {
                // The comma depends on whether the text so far is empty, so leading items whose
                // ToString is empty add nothing and no comma: items "" and "b" give "[b]".
                if (string.IsNullOrEmpty(result))
                    result += item.ToString();
                else
                    result = result + "," + item.ToString();
            }

            return "[" + result + "]";
        }

        public static string GetStringFromDictionary<T1, T2>(Dictionary<T1, T2> fromDic)
        {
            if (fromDic == null)
                return "";

            string result = "";

            foreach (KeyValuePair<T1, T2> kv in fromDic)
            {
                // Keys are wrapped in quotes and values are not, with no escaping of either.
                string itemString = "\"" + kv.Key.ToString() + "\":" + kv.Value.ToString();

                if (string.IsNullOrEmpty(result))
                {
                    result += itemString;
                }
                else
                {
                    result = result + "," + itemString;
                }
            }
            return "{" + result + "}";
        }
    }
}
