/*
 * Fixed version strings for the SDK and its Android, iOS and Windows native parts.
 */
namespace MidaVex.Core.Unity
{
    internal static class SdkVersion
    {
        public static readonly string Version = "1.0.0";
        public static readonly string AndroidSdkVersion = "1.0.0";
        public static readonly string IOSSdkVersion = "1.0.0";
        public static readonly string WindowsSdkVersion = "1.0.0.0";
    }
}
