/*
 * Holds the fixed English messages the editor SDK shows when a game update is recommended or
 * required, and when the service is closed.
 */
namespace MidaVex.Editor.SDK
{
    /// <summary>The editor SDK's user-facing texts.</summary>
    internal static class Resources
    {
        public static readonly string tube_sdk_app_update_recommended = "A new version of the game is available.";
        public static readonly string tube_sdk_app_update_required = "Please update the game to continue.";
        public static readonly string tube_sdk_app_service_status_close = "The service is closed.";
    }
}
