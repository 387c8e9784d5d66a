using System;
using UnityEngine;
using Midavex.Base;
using Midavex.Impl.Common;
using Midavex.Impl.Internal;

namespace Midavex.Impl.Obnenix
{
    public sealed class KGObnenixGuildChat
    {
        /// <summary>
        /// 
        /// 길드에서 주고 받을 메세지를 보냅니다.
        /// 
        /// </summary>
        /// 
        /// <param name="worldId"> 
        /// 
        /// 전송할 월드 id
        /// 
        /// </param>
        /// 
        /// <param name="guildId">
        /// 
        /// 전송할 길드 id
        /// 
        /// </param>
        /// 
        /// <param name="templateId">
        /// 
        /// 전송할 메세지 template id
        /// 
        /// </param>
        /// 
        /// <param name="extra">
        /// 
        /// 길드 메세지에 포함할 문자열 데이터
        /// 
        /// </param>    
        /// 
        /// <param name="callback">
        /// 
        /// 결과를 처리하기 위한 콜백을 등록합니다.
        /// 
        /// </param>
        /// 
        /// <remarks>
        /// 
        /// [주의] Website에 미리 guild message template을 등록해야 합니다.
        /// 
        /// </remarks>    
        /// 
        public static void SendGuildChatMessage(int worldId, int guildId, int templateId, string extra, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResultCode.CommonUnauthorized), callback))
                return;

            KGDebug.Debug("Impl.Obnenix.KGObnenixGuildChat.SendGuildChatMessage(" + worldId + ", " + guildId + ", " + templateId + ", " + extra + ")");

            NZSessionRequest request = NZSessionRequest.SendGuildChatRequest(worldId, guildId, templateId, extra);
            NZCore.instance.SendRequest(request, (result, content) =>
            {
                callback(result);
            });
        }

        public static void SendNewGuildChatMessage(int worldId, int guildId, int templateId, string extra, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback(NZCore.instance.isAuthorized, new NZResult(NZResultCode.CommonUnauthorized), callback))
                return;

            KGDebug.Debug("Impl.Obnenix.KGObnenixGuildChat.SendNewGuildChatMessage(" + worldId + ", " + guildId + ", " + templateId + ", " + extra + ")");

            NZSessionRequest request = NZSessionRequest.SendNewGuildChatRequest(worldId, guildId, templateId, extra);
            NZCore.instance.SendRequest(request, (result, content) =>
            {
                callback(result);
            });
        }
    }
}
