/*
 * Resolves three base service URLs once, when the class is first used, by asking the session
 * configuration for each one with a key and a default. Callers append paths such as v1/friends
 * directly, and every default ends in a slash.
 */
namespace Midavex.Impl.Obnenix
{
    class NZObnenixHost
    {
        public static readonly string GameAPI = KGSession.configuration.ServiceUrl("obnenixGameApiUrl", "https://game-api.obnenix.com/");
        public static readonly string KAPI = KGSession.configuration.ServiceUrl("obnenixKapiUrl", "https://kapi.obnenix.com/");
        public static readonly string GameKAPI = KGSession.configuration.ServiceUrl("obnenixGameKapiUrl", "https://game-kapi.obnenix.com/");

    }
}
