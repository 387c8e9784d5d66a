/*
 * Wraps one group chat's data in a string-keyed dictionary and reads its id, title, image URL and
 * member count by fixed keys. When a key is absent, the getters return -1 for the id and member
 * count and null for the strings. These defaults differ from a real zero or an empty string.
 */
namespace Midavex.Impl.Obnenix
{
    using System.Collections.Generic;
    using Midavex.Impl.Message;

    public sealed class NZObnenixChatInfo : NZObject<string, object>
    {
        static readonly string keyChatId = "chatId";
        static readonly string keyTitle = "title";
        static readonly string keyImageUrl = "imageUrl";
        static readonly string keyMemberCount = "memberCount";

        /// <summary>
        /// 멀티채팅방의 ID
        /// </summary>
        public long chatId
        {
            get
            {
                return this.GetValueOrDefault<string, long>(keyChatId, -1);
            }
        }

        /// <summary>
        /// 멀티채팅방의 채팅방 이름
        /// </summary>
        public string title
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyTitle, null);
            }
        }

        /// <summary>
        /// 채팅방 대표 이미지 URL
        /// </summary>
        public string imageUrl
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyImageUrl, null);
            }
        }

        /// <summary>
        /// 해당 멀티채팅방 참여 인원
        /// </summary>
        public int memberCount
        {
            get
            {
                return this.GetValueOrDefault<string, int>(keyMemberCount, -1);
            }
        }

        /// <summary>
        /// Only code in the same assembly can construct it. The dictionary passed in must already
        /// use these camelCase keys.
        /// </summary>
        internal NZObnenixChatInfo(Dictionary<string, object> dic) : base(dic)
        {

        }
    }
}
