using Midavex.Base;

namespace Midavex.SDK
{
    /**
     * @if English
     * IdpCode STRING
     * @endif
     */
    public sealed class KGIdpCodeString
    {
        /**
         * @if English
         * @brief IDp_CODE_OBNENIX
         * @elseif Korean
         * @brief IDp_CODE_OBNENIX
         * @endif
         */
        public static readonly string Obnenix = "Obnenix";
        /**
         * @if English
         * @brief IDp_CODE_GOOGLE
         * @elseif Korean
         * @brief IDp_CODE_GOOGLE
         * @endif
         */
        public static readonly string Google = "Google";
        /**
         * @if English
         * @brief IDp_CODE_FACEBOOK
         * @elseif Korean
         * @brief IDp_CODE_FACEBOOK
         * @endif
         */
        public static readonly string Facebook = "Facebook";
        /**
         * @if English
         * @brief IDp_CODE_GUEST
         * @elseif Korean
         * @brief IDp_CODE_GUEST
         * @endif
         */
        public static readonly string Guest = "Guest";
        /**
         * @if English
         * @brief IDp_CODE_OCULUS_QUEST
         * @elseif Korean
         * @brief IDp_CODE_OCULUS_QUEST
         * @endif
         */
        public static readonly string Oculus = "Oculus";
        /**
         * @if English
         * @brief IDp_CODE_GAME_CENTER
         * @elseif Korean
         * @brief IDp_CODE_GAME_CENTER
         * @endif
         */
        public static readonly string AppleGameCenter = "AppleGameCenter";
    }
}
