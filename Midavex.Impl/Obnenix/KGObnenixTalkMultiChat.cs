namespace Midavex.Impl.Obnenix
{
    using System;
    using System.Collections.Generic;
    using Midavex.Impl.Message;
    using Base;

    /// <summary>
    /// 카카오 톡 멀티 채팅 정보를 가지고 있는 객체를 제공합니다.
    /// </summary>
    public class KGObnenixTalkMultiChat : NZObject<string, object>
    {
        static readonly string keyChatId = "chatId";
        static readonly string keyTitle = "title";
        static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";
        static readonly string keyMemberCount = "memberCount";
        static readonly string keyMemberThumbnailImageUrls = "memberThumbnailImageUrls";
        static readonly string keyChatType = "chatType";

        /// <summary>
        /// 그룹 채팅의 id
        /// </summary>
        public long chatId
        {
            get
            {
               return this.GetValueOrDefault<string, long>(keyChatId, 0);
            }
        }

        /// <summary>
        /// 그룹 채팅 이름
        /// </summary>
        public string title
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyTitle, "");
            }
        }

        /// <summary>
        /// 그룹 채팅 대표 이미지 URL
        /// </summary>
        public string thumbnailImageUrl
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyThumbnailImageUrl, "");
            }
        }

        /// <summary>
        /// 그룹 채팅 참여 인원 수
        /// </summary>
        public int memberCount
        {
            get
            {
                return this.GetValueOrDefault<string, int>(keyMemberCount, 0);
            }
        }

        /// <summary>
        /// 그룹 채팅 참여 인원의 썸네일 정보 URL
        /// </summary>
        public List<string> memberThumbnailImageUrls { get; private set;}

        /// <summary>
        /// 이 채팅방이 오픈채팅방인지 아닌지를 나타냅니다.
        /// </summary>
        public KGObnenixTalkMultiChatType chatType
        {
            get
            {
                return this.GetValueOrDefault<string, KGObnenixTalkMultiChatType>(keyChatType, KGObnenixTalkMultiChatType.Normal);
            }
        }

        internal KGObnenixTalkMultiChat(Dictionary<string, object> dic) : base(dic)
        {
        }

        /// <summary>
        /// 현재 앱에서 생성한 카카오톡 채팅방 리스트를 조회합니다.
        /// </summary>
        /// <param name="offset">데이터의 시작 지점</param>
        /// <param name="limit">가져오고자 하는 최대 데이터 수</param>
        /// <param name="callback">완료 후 callback</param>
        [ResponseId("totalCount", "multiChatList")]
        public static void LoadMultiChatList(int offset, int limit, Action<NZResult, int, List<KGObnenixTalkMultiChat>> callback)
        {
            NZObnenixRequest.Request(NZObnenixHost.GameKAPI + "v1/api/talk/chats?chat_type=multi&offset=" + offset + "&limit=" + limit, new Dictionary<string, object>(), (NZResult result, Dictionary<string, object> content) => {

                if(result.isSuccess)
                {
                    int totalCount = Convert.ToInt32(content["total_count"]);

                    object[] chatDicArray = (object[])content["elements"];
                    var multiChatList = new List<KGObnenixTalkMultiChat>();
                    foreach(var chatDic in chatDicArray)
                    {
                        var item = new Dictionary<string, object>() {
                            { "chatId", ((Dictionary<string, object>)chatDic)["id"] },
                            { "title", ((Dictionary<string, object>)chatDic)["title"] },
                            { "thumbnailImageUrl", ((Dictionary<string, object>)chatDic)["image_url"] },
                            { "memberCount", ((Dictionary<string, object>)chatDic)["member_count"] }
                        };

                        multiChatList.Add(new KGObnenixTalkMultiChat(item));
                    }

                    callback(result, totalCount, multiChatList);
                }
                else
                {
                    callback(result, 0, null);
                }
            });
        }

        /// <summary>
        /// 현재 멀티채팅에 템플릿 메시지를 보냅니다.
        /// </summary>
        /// <param name="templateId">메시지 템플릿의 ID</param>
        /// <param name="arguments">템플릿 argument의 key, value</param>
        /// <param name="callback">요청 완료 후 callback</param>
        public void SendMultiChatMessage(string templateId, Dictionary<string, object> arguments, Action<NZResult> callback)
        {
            NZObnenixRequest.Request(NZObnenixHost.GameKAPI + "v1/api/talk/message/send", new Dictionary<string, object>() {
                { "template_id", templateId },
                { "receiver_id_type", "chat_id"},
                { "receiver_id", chatId },
                { "args", arguments }
            }, (NZResult result, Dictionary<string, object> content) =>
            {
                callback(result);
            });
        }
    }
}
