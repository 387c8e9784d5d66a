/*
 * Holds one page of friends and a total count. It is built either empty, for the request handlers
 * to fill, or from a dictionary whose friendInfoList entry is turned into friend objects.
 */
namespace Midavex.Impl.Obnenix
{
    using System.Collections.Generic;
    using Midavex.Impl.Message;

    public sealed class NZObnenixFriendsResponse : NZObject<string, object>
    {
        internal static readonly string keyTotalCount = "totalCount";
        internal static readonly string keyFriendInfoList = "friendInfoList";

        public int totalCount
        {
            get
            {
                return this.GetValueOrDefault<string, int>(keyTotalCount, -1);
            }
        }

        public List<NZObnenixFriendInfo> friendInfos { get; private set; }

        /// <summary>
        /// This constructor only creates the empty list. The request handlers then set totalCount
        /// through the indexer and add friends one at a time.
        /// </summary>
        internal NZObnenixFriendsResponse()
        {
            this.friendInfos = new List<NZObnenixFriendInfo>();
        }

        internal NZObnenixFriendsResponse(Dictionary<string, object> dic) : base(dic)
        {
            BuildSubitems();
        }

        void BuildSubitems()
        {
            this.friendInfos = new List<NZObnenixFriendInfo>();
            // As in the chat response, the entry must be exactly a Dictionary<string, object>[],
            // or the cast throws from the constructor.
            foreach(var friend in ((Dictionary<string, object>[])this[keyFriendInfoList]))
                this.friendInfos.Add(new NZObnenixFriendInfo(friend));
        }
    }
}
