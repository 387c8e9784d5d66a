/*
 * Holds one page of friends, a total count and a list of NZObnenixFriendInfo, under fixed keys.
 * Setters serve pages built in code, and a dictionary constructor turns a raw friend array into
 * typed entries.
 */
using System.Collections.Generic;

namespace Midavex.Impl.Unity
{
    public sealed class NZObnenixFriendsResponse : NZObject<string, object>
    {
        internal static readonly string keyTotalCount = "totalCount";
        internal static readonly string keyFriendInfoList = "friendInfoList";

        public int totalCount
        {
            // The fallback value here is 0, whereas NZObnenixChatResponse passes -1 for the same
            // key.
            get { return this.GetValueOrDefault(NZObnenixFriendsResponse.keyTotalCount, 0); }
            set { this[NZObnenixFriendsResponse.keyTotalCount] = value; }
        }

        public List<NZObnenixFriendInfo> friendInfoList
        {
            get { return this.GetValueOrDefault(NZObnenixFriendsResponse.keyFriendInfoList, new List<NZObnenixFriendInfo>()); }
            set { this[NZObnenixFriendsResponse.keyFriendInfoList] = value; }
        }

        internal NZObnenixFriendsResponse()
        { }

        internal NZObnenixFriendsResponse(Dictionary<string, object> dic)
        : base(dic)
        {
            this.BuildSubitems();
        }

        private void BuildSubitems()
        {
            // Needs an array of dictionaries under friendInfoList; any other type throws
            // InvalidCastException, and a null value fails in the foreach.
            Dictionary<string, object>[] rawFriendInfoList = (Dictionary<string, object>[])this[NZObnenixFriendsResponse.keyFriendInfoList];
            this.friendInfoList = new List<NZObnenixFriendInfo>();
            foreach (Dictionary<string, object> friendDic in rawFriendInfoList)
                this.friendInfoList.Add(new NZObnenixFriendInfo(friendDic));
        }
    }
}
