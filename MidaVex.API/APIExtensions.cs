/*
 * Converts the configuration enums for server type, log level and theme into the matching MILATRA
 * API enums by a plain numeric cast, so each pair of enums must keep the same underlying values.
 */
using static MidaVex.Core.Unity.Configuration;

namespace MidaVex.API
{
    static class APIExtensions
    {
        public static MILATRAServerType ToMILATRAServerType(this ServerType serverType)
        {
            return (MILATRAServerType)serverType;
        }

        public static MILATRALogLevel ToMILATRALogLevel(this LogLevel logLevel)
        {
            return (MILATRALogLevel)logLevel;
        }

        public static MILATRATheme ToMILATRATheme(this Theme theme)
        {
            return (MILATRATheme)theme;
        }
    }
}
