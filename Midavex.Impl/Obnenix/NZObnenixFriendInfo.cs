/*
 * Represents one friend as a string-keyed dictionary read through typed properties. Each property
 * returns a default when its key is absent: 0 for ids, false for flags, null for strings.
 * CreateFromRawData turns a server friend element into this object by copying seven snake_case
 * fields into the camelCase keys the properties read. That path sets neither id nor playerId, so
 * friends built from raw data report 0 and null for those two.
 */
namespace Midavex.Impl.Obnenix
{
    using System.Collections.Generic;
    using Midavex.Impl.Message;

    public sealed class NZObnenixFriendInfo : NZObject<string, object>
    {
        /// <summary>
        /// These are the internal camelCase keys. The server's field names appear only inside
        /// CreateFromRawData.
        /// </summary>
        static readonly string keyId = "id";
        static readonly string keyUuid = "uuid";
        static readonly string keyServiceUserId = "serviceUserId";
        static readonly string keyNickname = "profileNickname";
        static readonly string keyThumbnailImagePath = "profileThumbnailImage";
        static readonly string keyAppRegistered = "appRegistered";
        static readonly string keyAllowMsg = "allowMsg";
        static readonly string keyTalkOs = "talkOs";

        /// <summary>
        /// No raw field maps to this key. It has a value only when a dictionary passed straight to
        /// the constructor contains it.
        /// </summary>
        static readonly string keyPlayerId = "playerId";

        public long id
        {
            get
            {
                return this.GetValueOrDefault<string, long>(keyId, 0);
            }
        }

        /// <summary>
        /// 친구의 UUID
        /// </summary>
        public string uuid
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyUuid, null);
            }
        }

        /// <summary>
        /// 	친구의 회원번호
        /// </summary>
        public long serviceUserId
        {
            get
            {
                return this.GetValueOrDefault<string, long>(keyServiceUserId, 0);
            }
        }

        /// <summary>
        /// 친구의 닉네임
        /// </summary>
        public string profileNickname
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyNickname, null);
            }
        }

        /// <summary>
        /// 	친구의 프로필 썸네일 이미지 URL
        /// </summary>
        public string profileThumbnailImage
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyThumbnailImagePath, null);
            }
        }

        /// <summary>
        /// 	현재 앱에 가입된 사용자인지를 나타냅니다. 가입된 사용자가 아니면 false를 리턴합니다.
        /// </summary>
        public bool isAppRegistered
        {
            get
            {
                return this.GetValueOrDefault<string, bool>(keyAppRegistered, false);
            }
        }

        /// <summary>
        /// 	메시지 수신 허용 상태를 표현합니다. true가 허용 상태입니다.
        /// </summary>
        public bool isAllowMsg
        {
            get
            {
                // A friend whose data lacks allowMsg reads as not allowing messages.
                return this.GetValueOrDefault<string, bool>(keyAllowMsg, false);
            }
        }

        /// <summary>
        /// 	친구가 사용하는 카카오톡의 OS
        /// </summary>
        public string talkOs
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyTalkOs, null);
            }
        }

        /// <summary>
        /// 친구의 player id. 값이 없다면 null을 리턴합니다.
        /// </summary>
        public string playerId
        {
            get
            {
                return this.GetValueOrDefault<string, string>(keyPlayerId, null);
            }
        }

        /// <summary>
        /// 	생성자
        /// </summary>
        internal NZObnenixFriendInfo(Dictionary<string, object> dic) : base(dic)
        {
            
        }

        /// <summary>
        /// Public factory used by the friend-list handlers for each element of the server's
        /// response.
        /// </summary>
        public static NZObnenixFriendInfo CreateFromRawData(Dictionary<string, object> raw)
        {
            // Each raw field is read with the dictionary indexer, so an element missing any of the
            // seven fields throws KeyNotFoundException. In the friend-list handlers that becomes a
            // ClientException result.
            var item = new Dictionary<string, object>()
            {
                { keyUuid, raw["uuid"] },
                { keyServiceUserId, raw["service_user_id"] },
                { keyAppRegistered, raw["app_registered"] },
                { keyNickname, raw["profile_nickname"] },
                { keyThumbnailImagePath, raw["profile_thumbnail_image"] },
                { keyTalkOs, raw["talk_os"] },
                { keyAllowMsg, raw["allow_msg"] }
            };
            var friendInfo = new NZObnenixFriendInfo(item);
            return friendInfo;
        }
    }
}
