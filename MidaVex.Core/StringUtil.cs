/*
 * Small string helpers: null to empty, Base64 to UTF-8 text, lowercase enum names, URL query
 * building and list conversion.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;


namespace MidaVex.Core
{
    internal static class StringUtil
    {
        public static string SafeString( this string input )
        {
            if( input == null )
                return string.Empty;
            else
                return input;
        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on invalid input and
        /// ArgumentNullException on null; neither is caught here.
        /// </summary>
        public static string FromBase64( this string base64String )
        { 
            byte[] bytes = Convert.FromBase64String( base64String );
            return Encoding.UTF8.GetString( bytes );
        }

        public static string ToLowerString(this Enum value)
        {
            return value.ToString().ToLower();
        }

        /// <summary>
        /// Example: "/api" with {a:1, b:"x y"} gives "/api?a=1&amp;b=x%20y", and "/api?v=2" with
        /// {a:1} gives "/api?v=2&amp;a=1". Keys and values are percent-escaped, and a null value
        /// becomes an empty string through Convert.ToString.
        /// </summary>
        public static string AddParametersToUrl(this string baseUrl, Dictionary<string, object> parameters)
        {
            if (parameters == null || !parameters.Any())
                return baseUrl;

            var queryString = new StringBuilder(baseUrl);
            if (!baseUrl.Contains("?"))
            {
                queryString.Append("?");
            }
            else
            {
                queryString.Append("&");
            }

            var parameterStrings = string.Join("&", parameters.Select(kvp => $"{Uri.EscapeDataString(kvp.Key)}={Uri.EscapeDataString(Convert.ToString(kvp.Value))}"));
            queryString.Append(parameterStrings);

            return queryString.ToString();
        }

        public static List<string> ToStringList(this List<object> source)
        {
            return source.ConvertAll(obj => Convert.ToString(obj));
        }
    }
}
