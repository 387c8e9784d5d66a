/*
 * Describes a Talk group chat as dictionary entries exposed through read-only typed getters.
 * LoadGroupChats fetches one page of group chats from the Obnenix REST API, renames each element's
 * snake_case fields to the internal keys, and wraps each element in an instance. The member
 * thumbnail URLs are copied into a separate list once, at construction, instead of being read from
 * the dictionary.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;
using Midavex.Impl.Obnenix;


namespace Midavex.Impl
{
	/// <summary>
	/// Sealed and read-only from outside: instances come only from the internal constructor, which
	/// LoadGroupChats calls.
	/// </summary>
	public sealed class KGObnenixTalkGroupChat : NZObject<string, object>
    {
        private static readonly string keyChatId = "chatId";
        private static readonly string keyTitle = "title";
        private static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";
        private static readonly string keyMemberCount = "memberCount";
        private static readonly string keyMemberThumbnailImageUrls = "memberThumbnailImageUrls";
        private static readonly string keyChatType = "chatType";
		
        /// <summary>
        /// Absent entries read as 0, "", 0 and Regular respectively.
        /// </summary>
        public long chatId { get { return this.GetValueOrDefault(keyChatId, (long)0); } }
        public string title { get { return this.GetValueOrDefault(keyTitle, ""); } }
        public string thumbnailImageUrl { get { return this.GetValueOrDefault(keyThumbnailImageUrl, ""); } }
        public int memberCount { get { return this.GetValueOrDefault(keyMemberCount, 0); } }
        /// <summary>
        /// Not backed by the dictionary. It is filled once in the constructor and cannot be
        /// replaced from outside.
        /// </summary>
        public List<string> memberThumbnailImageUrls { get; private set; }
        public KGObnenixTalkGroupChatType chatType { get { return this.GetValueOrDefault(keyChatType, KGObnenixTalkGroupChatType.Regular); } }

        internal KGObnenixTalkGroupChat(Dictionary<string, object> dic) : base(dic)
        {
            memberThumbnailImageUrls = new List<string>();
            // The "as object[]" cast turns a value of any other type into an empty list instead of
            // throwing. Each URL passes through Convert.ToString, so a null entry becomes "".
            object[] urls = dic.ContainsKey(keyMemberThumbnailImageUrls) ? dic[keyMemberThumbnailImageUrls] as object[] : null;
            if (urls != null)
                foreach (object url in urls)
                    memberThumbnailImageUrls.Add(Convert.ToString(url));
        }

        public override string ToString()
        {
            return string.Format("<KGObnenixTalkGroupChat(chatId:{0}, title:{1}, thumbnailImageUrl:{2}, memberCount:{3}, memberThumbnailImageUrls:{4}, chatType:{5})>", chatId, title, thumbnailImageUrl, memberCount, KGJson.ObjectToJson(memberThumbnailImageUrls), chatType.ToString());
        }

        /// <summary>
        /// Only the exact string "open" maps to Open. Anything else, including "" from a missing
        /// chat_type, maps to Regular.
        /// </summary>
        private static KGObnenixTalkGroupChatType GroupChatTypeFromString(string groupChatType)
        {
            if (groupChatType.Equals("open"))
                return KGObnenixTalkGroupChatType.Open;

            return KGObnenixTalkGroupChatType.Regular;
        }

        [ResponseId("totalCount", "groupChats")]
        public static void LoadGroupChats(int offset, int limit, Action<NZResult, int, List<KGObnenixTalkGroupChat>> callback)
        {
            // Outside the Unity editor, this reports NotSupported with a null list before the
            // authorization check runs.
            if(!NZSystemInternal.IsUnityEditor())
            {
                callback(new NZResult(NZResult.NZResultCode.NotSupported, "Not Supported on Webgl."), 0, null);
                return;
            }
            if(NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), 0, null, callback))
                return;
    
            KGDebug.Debug("Impl.KGObnenixTalkGroupChat.LoadGroupChats("+offset+", "+limit+ ")");

            // Requests multi-member chats in ascending order. offset and limit are inserted into
            // the query string as given.
            string api = KGObnenixHost.obnenixAPI + "v1/api/talk/chat/list?offset="+offset+"&limit=" + limit + "&filter=multi&secure_resource=true&order=asc";
            KGObnenixRequest.Request(api, null, NZWWW.NZHttpMethod.Get, (NZResult result, Dictionary<string, object> response) => {
                int totalCount = 0;
                List<KGObnenixTalkGroupChat> items = new List<KGObnenixTalkGroupChat>();

                if (result.isSuccess)
                {
                    object[] elements =(object[])response["elements"];
                    if(null != elements && 0 != elements.Length)
                    {
                        
                        foreach (Dictionary <string, object> aitem in elements)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();

                            // id, title and member_count are required, since each is read by
                            // indexer.
                            dic[keyChatId] = Convert.ToInt64(aitem["id"]);
                            dic[keyTitle] = Convert.ToString(aitem["title"]);
                            // A missing image_url is stored as "", so the getter returns "" rather
                            // than the default.
                            if (aitem.ContainsKey("image_url"))
                                dic[keyThumbnailImageUrl] = Convert.ToString(aitem["image_url"]);
                            else
                                dic[keyThumbnailImageUrl] = "";
                            dic[keyMemberCount] = Convert.ToInt32(aitem["member_count"]);
                            if(aitem.ContainsKey("display_member_images"))
                                dic[keyMemberThumbnailImageUrls] =(object[])aitem["display_member_images"];
                            dic[keyChatType] = GroupChatTypeFromString(Convert.ToString(aitem["chat_type"]));
                            
                            items.Add(new KGObnenixTalkGroupChat(dic));
                        }
                    }
					// total_count is read only on success. A failure passes the original result, 0
					// and an empty list.
					totalCount = Convert.ToInt32(response["total_count"]);

                }
                callback(result, totalCount, items);
            });
        }

    }
}
