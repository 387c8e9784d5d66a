using Midavex.Base;
using Midavex.Impl;
using Midavex.Impl.Internal;
using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Midavex.SDK.Obnenix
{
    /// <summary>
    /// 카카오톡 그룹 채팅방 정보를 모델
    /// </summary>
    public sealed class KGObnenixTalkGroupChat : KGObject<string, object>
    {
        private static readonly string keyChatId = "chatId";
        private static readonly string keyTitle = "title";
        private static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";
        private static readonly string keyMemberCount = "memberCount";
        private static readonly string keyMemberThumbnailImageUrls = "memberThumbnailImageUrls";
        private static readonly string keyChatType = "chatType";

        /// <summary>
        /// 카카오톡 채팅방 ID로서 채팅 화면 이동 용도로 사용한다.
        /// </summary>
        /// <value>The chat identifier.</value>
        public long chatId { get { return this.GetValueOrDefault(keyChatId, 0L); } }
        /// <summary>
        /// 카카오톡 채팅방의 대화명
        /// </summary>
        /// <value>The title.</value>
        public string title { get { return this.GetValueOrDefault(keyTitle, ""); } }
        /// <summary>
        /// 카카오톡 채팅방의 대표 이미지 url
        /// </summary>
        /// <value>The thumbnail image url.</value>
        public string thumbnailImageUrl { get { return this.GetValueOrDefault(keyThumbnailImageUrl, ""); } }
        /// <summary>
        /// 카카오톡 채팅방에 참여중인 카카오톡 사용자 수
        /// </summary>
        /// <value>The member count.</value>
        public int memberCount { get { return this.GetValueOrDefault(keyMemberCount, 0); } }
        /// <summary>
        /// 카카오톡 채팅방에 참여중인 사용자의 프로필 이미지 url 목록
        /// </summary>
        /// <value>The member thumbnail image urls.</value>
        public List<string> memberThumbnailImageUrls { get; private set;}
        /// <summary>
        /// 채팅방 유형
        /// </summary>
        /// <value>The type of the chat.</value>
        public KGObnenixTalkGroupChatType chatType { get { return this.GetValueOrDefault(keyChatType, KGObnenixTalkGroupChatType.Regular); } }


        private static void _LoadGroupChatList(int offset, int limit, Action<KGResult, int, List<KGObnenixTalkGroupChat>> callback)
        {
            List<KGObnenixTalkGroupChat> chatList = null;
            int totalCount = 0;
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.KGObnenixTalkGroupChat.LoadGroupChats(offset, limit, (result, count, list) =>
                {
                    chatList = new List<KGObnenixTalkGroupChat>();
                    if (list != null && list.Count > 0)
                    {
                        foreach (var item in list)
                        {
                            chatList.Add(new KGObnenixTalkGroupChat(item.AsDictionary()));
                        }
                    }
                
                    totalCount = count;
                    callback(new KGResult(result), totalCount, chatList);
                });
            }
            else
            {
                InterfaceBroker.RequestAsync("Zinny://ObnenixTalkGroupChat.loadGroupChats",
                () => {
                    var param = new Dictionary<string, object>();
                    param.Add("offset", offset);
                    param.Add("limit", limit);
                    return param;
                },
                content => {
                    chatList = new List<KGObnenixTalkGroupChat>();
                    if (((object[])content["groupChats"]).Length != 0) {
                        foreach (Dictionary<string, object> val0 in (Dictionary<string, object>[])content["groupChats"])
                        {
                            chatList.Add(new KGObnenixTalkGroupChat(val0));
                        }
                    }
                    totalCount = (int)content["totalCount"];
                },
                result => {
                    callback?.Invoke(result, totalCount, chatList);
                }
                );
            }
        }
        /// <summary>
        /// offset과 limit 파라메터로 Page 처리 가능한 현재 게임에서 만든 카카오톡 그룹 채팅방의 목록을 조회한다.
        /// </summary>
        /// <param name="offset">조회를 시작할 레코드의 위치</param>
        /// <param name="limit">조회할 레코드의 수</param>
        /// <param name="callback">카카오톡 그룹챗 목록 조회에 대한 처리 결과를 인자값으로 하는 콜백 Action 객체. 필수</param>
        public static void LoadGroupChatList(int offset, int limit, Action<KGResult, int, List<KGObnenixTalkGroupChat>> callback)
        {
            _LoadGroupChatList(offset, limit, callback);
        }

		internal KGObnenixTalkGroupChat(Dictionary<string, object> dic) :base(dic)
		{
            BuildSubitems(dic);
		}

        public override string ToString()
        {
            return string.Format("<KGObnenixTalkGroupChat(chatId:{0}, title:{1}, thumbnailImageUrl:{2}, memberCount:{3}, memberThumbnailImageUrls:{4}, chatType:{5})>",
                chatId,
                title,
                thumbnailImageUrl,
                memberCount,
                KGJson.ObjectToJson(memberThumbnailImageUrls),
                chatType.ToString()
                );
        }
        
        private void BuildSubitems(Dictionary<string, object> dic)
        {
            if(dic.ContainsKey(keyMemberThumbnailImageUrls)) {
                var jsonList = ((object[])dic[keyMemberThumbnailImageUrls]);
                memberThumbnailImageUrls = new List<string>();
                foreach (var val0 in jsonList) {
                    memberThumbnailImageUrls.Add(((string)val0));
                }
            }
        }
        

    }
}
