namespace Midavex.Impl.Obnenix
{
    class NZObnenixHost
    {
        public static readonly string GameAPI = "https://game-api.obnenix.com/";
        public static readonly string KAPI = "https://kapi.obnenix.com/";
        public static readonly string GameKAPI = "https://game-kapi.obnenix.com/";

    }
}
