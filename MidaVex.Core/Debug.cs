/*
 * Forwards error messages to GameLog as errors without a tag.
 */
namespace MidaVex.Core
{
    internal static class Debug
    {
        public static void LogE(string message)
        {
            GameLog.Error(null, message);
        }
    }
}
