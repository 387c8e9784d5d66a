/*
 * Builds the text of the files in an Android library folder from public fields that callers set
 * before calling TransformText: the manifest, project.properties, value resources, the network
 * security config and the configuration asset. Each template class stands alone; TransformText
 * reads only its own fields and returns the whole file as one string with \n line ends, so fields
 * can be set in any order. The helpers in TemplateText wrap entries in a resources element and
 * XML-escape values, while entry names are fixed literals written unescaped. The Windows
 * configuration template reuses AssetConfiguration.Write, so both configuration files share one
 * layout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace MidaVex.Template.Android
{
    /// <summary>Text templates of the MelvaVioDK.androidlib files: settable fields, then TransformText() gives the file.</summary>
    internal static class TemplateText
    {
        /// <summary>
        /// Null becomes an empty string before escaping, so a field left null yields an empty
        /// element rather than an exception; SecurityElement.Escape turns &lt;, &gt;, &amp;, " and
        /// ' into entities, for example "a&amp;b" becomes "a&amp;amp;b".
        /// </summary>
        public static string Escape(string value) => SecurityElement.Escape(value ?? string.Empty);

        /// <summary>
        /// Each item is indented four spaces and ended with a newline inside the XML declaration
        /// and the resources element; an empty sequence gives an empty resources element, and items
        /// itself must not be null.
        /// </summary>
        public static string Resources(IEnumerable<string> items) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<resources>\n" + string.Concat(items.Select(i => "    " + i + "\n")) + "</resources>\n";

        /// <summary>
        /// Only the value is escaped, the name goes in as it is; translatable="false" keeps the
        /// entry out of localisation.
        /// </summary>
        public static string String(string name, string value) =>
            $"<string name=\"{name}\" translatable=\"false\">{Escape(value)}</string>";

        /// <summary>
        /// A null list gives an empty string-array element; the items are written on one line in
        /// list order with nothing between them.
        /// </summary>
        public static string StringArray(string name, IEnumerable<string> values) =>
            $"<string-array name=\"{name}\">" + string.Concat((values ?? Enumerable.Empty<string>()).Select(v => $"<item>{Escape(v)}</item>")) + "</string-array>";
    }

    /// <summary>AndroidManifest.xml of the androidlib: permissions, the enabled platforms and the network security config.</summary>
    public partial class AndroidManifestTemplate
    {
        /// <summary>
        /// Read only when platforms contains "obnenix".
        /// </summary>
        public class ObnenixOptions
        {
            public bool isSdkDeveloper;
            /// <summary>
            /// Joined with commas into one meta-data value; an empty list leaves that meta-data
            /// entry out entirely.
            /// </summary>
            public List<string> appGroupSecrets = new List<string>();
        }

        public class PermissionOptions
        {
            /// <summary>
            /// When true, the manifest also declares the POST_NOTIFICATIONS permission.
            /// </summary>
            public bool usePush;
        }

        /// <summary>
        /// Joined with commas into one meta-data value, so {"obnenix","google"} gives
        /// "obnenix,google" and an empty list writes an empty value; the later check for "obnenix"
        /// is exact and case-sensitive.
        /// </summary>
        public List<string> platforms = new List<string>();
        public ObnenixOptions obnenix = new ObnenixOptions();
        public PermissionOptions permissions = new PermissionOptions();

        public virtual string TransformText()
        {
            var text = new StringBuilder();
            text.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            text.Append("<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"com.midavex.sdk.unity\">\n");
            text.Append("    <uses-permission android:name=\"android.permission.INTERNET\" />\n");
            text.Append("    <uses-permission android:name=\"android.permission.ACCESS_NETWORK_STATE\" />\n");
            if (permissions.usePush)
                text.Append("    <uses-permission android:name=\"android.permission.POST_NOTIFICATIONS\" />\n");
            // Refers to @xml/network_security_config, so the library also needs the file that
            // NetworkSecurityConfigTemplate produces.
            text.Append("    <application android:networkSecurityConfig=\"@xml/network_security_config\">\n");
            text.Append($"        <meta-data android:name=\"com.midavex.sdk.platforms\" android:value=\"{TemplateText.Escape(string.Join(",", platforms))}\" />\n");
            if (platforms.Contains("obnenix"))
            {
                // Written as the literal text true or false.
                text.Append($"        <meta-data android:name=\"com.midavex.sdk.obnenix.sdkDeveloper\" android:value=\"{(obnenix.isSdkDeveloper ? "true" : "false")}\" />\n");
                if (obnenix.appGroupSecrets.Count > 0)
                    text.Append($"        <meta-data android:name=\"com.midavex.sdk.obnenix.appGroupSecrets\" android:value=\"{TemplateText.Escape(string.Join(",", obnenix.appGroupSecrets))}\" />\n");
            }
            text.Append("    </application>\n");
            text.Append("</manifest>\n");
            return text.ToString();
        }
    }

    /// <summary>project.properties: marks the androidlib folder as an Android library project.</summary>
    public partial class ProjectPropertiesTemplate
    {
        /// <summary>
        /// The content is constant; this template has no settable fields.
        /// </summary>
        public virtual string TransformText() => "android.library=true\n";
    }

    /// <summary>res/values/melvavio_sdk_obnenix_auth.xml: the app key and the scheme and hosts the main manifest refers to.</summary>
    public partial class ResourceObnenix
    {
        public string appKey = string.Empty;

        /// <summary>
        /// The scheme is the prefix "obnenix" joined to the key, so key "abc" gives "obnenixabc"
        /// and an empty key gives only the prefix; the two host entries are fixed values.
        /// </summary>
        public virtual string TransformText() => TemplateText.Resources(new[]
        {
            TemplateText.String("obnenix_app_key", appKey),
            TemplateText.String("obnenix_scheme", "obnenix" + appKey),
            TemplateText.String("kakaolink_host", "kakaolink"),
            TemplateText.String("kakaostory_host", "kakaostory"),
        });
    }

    /// <summary>res/values/melvavio_google_auth.xml.</summary>
    public partial class ResourceGoogle
    {
        public string appId = string.Empty;
        public string webappClientId = string.Empty;
        public List<string> permissions = new List<string>();

        /// <summary>
        /// The permissions list becomes a string-array whose items keep the list order.
        /// </summary>
        public virtual string TransformText() => TemplateText.Resources(new[]
        {
            TemplateText.String("melvavio_google_app_id", appId),
            TemplateText.String("melvavio_google_web_client_id", webappClientId),
            TemplateText.StringArray("melvavio_google_permissions", permissions),
        });
    }

    /// <summary>res/values/melvavio_facebook_auth.xml (the names the Facebook SDK reads, plus the login scheme).</summary>
    public partial class ResourceFacebook
    {
        public string appId = string.Empty;
        public string clientToken = string.Empty;
        public List<string> permissions = new List<string>();

        /// <summary>
        /// The login scheme is "fb" followed by the app id, so app id "123" gives "fb123".
        /// </summary>
        public virtual string TransformText() => TemplateText.Resources(new[]
        {
            TemplateText.String("facebook_app_id", appId),
            TemplateText.String("facebook_client_token", clientToken),
            TemplateText.String("fb_login_protocol_scheme", "fb" + appId),
            TemplateText.StringArray("melvavio_facebook_permissions", permissions),
        });
    }

    /// <summary>res/values/melvavio_siwa_auth.xml.</summary>
    public partial class ResourceSigninWithApple
    {
        public string clientId = string.Empty;

        public virtual string TransformText() => TemplateText.Resources(new[]
        {
            TemplateText.String("melvavio_siwa_client_id", clientId),
        });
    }

    /// <summary>res/values/melvavio_twitter_auth.xml.</summary>
    public partial class ResourceTwitter
    {
        public string consumerKey = string.Empty;
        public string consumerSecret = string.Empty;

        public virtual string TransformText() => TemplateText.Resources(new[]
        {
            TemplateText.String("melvavio_twitter_consumer_key", consumerKey),
            TemplateText.String("melvavio_twitter_consumer_secret", consumerSecret),
        });
    }

    /// <summary>res/xml/network_security_config.xml: whether plain HTTP is allowed.</summary>
    public partial class NetworkSecurityConfigTemplate
    {
        /// <summary>
        /// Sets cleartextTrafficPermitted on the base config; false leaves only encrypted traffic
        /// allowed, and in both cases only system certificates are trusted.
        /// </summary>
        public bool useAllHttp;

        public virtual string TransformText() =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<network-security-config>\n" +
            $"    <base-config cleartextTrafficPermitted=\"{(useAllHttp ? "true" : "false")}\">\n" +
            "        <trust-anchors>\n            <certificates src=\"system\" />\n        </trust-anchors>\n" +
            "    </base-config>\n</network-security-config>\n";
    }

    /// <summary>assets/midavex_sdk_configuration.xml: the settings the native SDK reads at start (appId/appSecret may be comma lists).</summary>
    public partial class AssetConfiguration
    {
        public string appGroupId = string.Empty;
        public string appId = string.Empty;
        public string appSecret = string.Empty;
        public string appVersion = string.Empty;
        public string market = string.Empty;
        public string logLevel = string.Empty;
        public string serverType = string.Empty;

        public virtual string TransformText() => Write(appGroupId, appId, appSecret, appVersion, market, logLevel, serverType);

        /// <summary>
        /// Shared with the Windows template; every value is escaped and the elements keep this
        /// fixed order. A comma list stays as the text of one element, so appId "a,b" is written as
        /// &lt;appId&gt;a,b&lt;/appId&gt;.
        /// </summary>
        internal static string Write(string appGroupId, string appId, string appSecret, string appVersion, string market, string logLevel, string serverType) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n" +
            $"    <appGroupId>{TemplateText.Escape(appGroupId)}</appGroupId>\n" +
            $"    <appId>{TemplateText.Escape(appId)}</appId>\n" +
            $"    <appSecret>{TemplateText.Escape(appSecret)}</appSecret>\n" +
            $"    <appVersion>{TemplateText.Escape(appVersion)}</appVersion>\n" +
            $"    <market>{TemplateText.Escape(market)}</market>\n" +
            $"    <logLevel>{TemplateText.Escape(logLevel)}</logLevel>\n" +
            $"    <serverType>{TemplateText.Escape(serverType)}</serverType>\n" +
            "</configuration>\n";
    }
}
