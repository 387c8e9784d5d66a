/*
 * Holds a page of chat results. The total count is read from the wrapped dictionary, and the list
 * of chat info objects is built once in the constructor from the chatInfoList entry.
 */
namespace Midavex.Impl.Obnenix
{
    using System.Collections.Generic;
    using Midavex.Impl.Message;

    public sealed class NZObnenixChatResponse : NZObject<string, object>
    {
        internal static readonly string keyTotalCount = "totalCount";
        internal static readonly string keyChatInfoList = "chatInfoList";

        public int totalCount
        {
            get
            {
                return this.GetValueOrDefault<string, int>(keyTotalCount, -1);
            }
        }
        public List<NZObnenixChatInfo> chatInfoList { get; private set; }

        internal NZObnenixChatResponse(Dictionary<string, object> dic) : base(dic)
        {
            BuildSubitems();
        }

        void BuildSubitems()
        {
            this.chatInfoList = new List<NZObnenixChatInfo>();
            // The entry must be exactly a Dictionary<string, object>[]. An object[] that holds
            // dictionaries fails this cast, and the constructor throws.
            foreach(var chatInfoDic in (Dictionary<string, object>[])this[keyChatInfoList])
                this.chatInfoList.Add(new NZObnenixChatInfo(chatInfoDic));
        }
    }
}
