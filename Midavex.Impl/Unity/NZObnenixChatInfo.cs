/*
 * Wraps one chat entry's dictionary and exposes its chat id, title, image URL and member count
 * through typed getters keyed by fixed strings.
 */
using System.Collections.Generic;

namespace Midavex.Impl.Unity
{
    public sealed class NZObnenixChatInfo : NZObject<string, object>
    {
        private static readonly string keyChatId = "chatId";
        private static readonly string keyTitle = "title";
        private static readonly string keyImageUrl = "imageUrl";
        private static readonly string keyMemberCount = "memberCount";

        public long chatId
        {
            // Numeric getters pass -1 and string getters pass null as the fallback value to
            // GetValueOrDefault.
            get { return this.GetValueOrDefault(keyChatId, (long)-1); }
        }

        public string title
        {
            get { return this.GetValueOrDefault(keyTitle, (string)null); }
        }

        public string imageUrl
        {
            get { return this.GetValueOrDefault(keyImageUrl, (string)null); }
        }

        public int memberCount
        {
            get { return this.GetValueOrDefault(keyMemberCount, (int)-1); }
        }

        /// <summary>
        /// The dictionary goes straight to the base class; no values are parsed or checked here.
        /// </summary>
        public NZObnenixChatInfo(Dictionary<string, object> dic)
        : base(dic)
        {
        }
    }
}
