/*
 * Holds one page of chats, a total count and a list of NZObnenixChatInfo, under fixed keys in the
 * underlying NZObject. The dictionary constructor turns the raw chat array into typed entries
 * right after the base constructor runs.
 */
using System.Collections.Generic;

namespace Midavex.Impl.Unity
{
    public sealed class NZObnenixChatResponse : NZObject<string, object>
    {
        internal static readonly string keyTotalCount = "totalCount";
        internal static readonly string keyChatInfoList = "chatInfoList";

        public int totalCount
        {
            get { return this.GetValueOrDefault(NZObnenixChatResponse.keyTotalCount, -1); }
            set { this[NZObnenixChatResponse.keyTotalCount] = value; }
        }

        public List<NZObnenixChatInfo> chatInfoList
        {
            get { return this.GetValueOrDefault(NZObnenixChatResponse.keyChatInfoList, new List<NZObnenixChatInfo>()); }
            set { this[NZObnenixChatResponse.keyChatInfoList] = value; }
        }

        internal NZObnenixChatResponse()
        { }

        internal NZObnenixChatResponse(Dictionary<string, object> dic)
        : base(dic)
        {
            this.BuildSubitems();
        }

        private void BuildSubitems()
        {
            // The raw value must be an array of dictionaries: a List or any other shape throws
            // InvalidCastException, and a null value makes the foreach throw
            // NullReferenceException. The typed list then replaces the raw array under the same
            // key.
            Dictionary<string, object>[] chatDics = (Dictionary<string, object>[])this[NZObnenixChatResponse.keyChatInfoList];
            this.chatInfoList = new List<NZObnenixChatInfo>();
            foreach (Dictionary<string, object> chatDic in chatDics)
                this.chatInfoList.Add(new NZObnenixChatInfo(chatDic));
        }
    }
}
