/*
 * Sends Obnenix Talk messages for the logged-in user: invites, game messages and group chat
 * messages, each also in a "New" form. Each sender builds an NZSessionRequest from the target
 * dictionary, a template id and template arguments, and hands it to NZCore.instance.SendRequest.
 * The response content is dropped, so callers only get an NZResult. Each public method first
 * passes the authorization flag and a NotAuthorized result to AssertCallback, and stops before
 * building any request when that returns true. The image overload of SendGameMessage runs
 * KGObnenixTalk.UploadGameImage first and only sends once the upload has produced a URL.
 */
using System;
using System.Collections.Generic;
using Midavex;
using Midavex.Base;
using Midavex.Impl.Internal;
using Midavex.Impl.Common;

namespace Midavex.Impl.Obnenix
{
    public sealed class KGObnenixTalkMessage
    {
        /// <summary>
        /// Shows nothing. After the authorization check it reports Success at once, on the caller's
        /// thread.
        /// </summary>
        public static void ShowAllowMessageSettingView(Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;

            callback(new NZResult(KGResultCode.Success));
        }

        /// <summary>
        /// The profile, template id and argument dictionary go to the request factory unchanged.
        /// Only the template id is logged.
        /// </summary>
        public static void SendInviteMessage(Dictionary<string, object> obnenixProfile, string templateId, Dictionary<string, string> argumentDic, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkMessage.SendInviteMessage(" + templateId + ")");

            NZSessionRequest request = NZSessionRequest.SendInviteMessageRequest(obnenixProfile, templateId, argumentDic);
            // The content dictionary is ignored, so success or failure comes entirely from the
            // result the request layer produces.
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                callback(result);
            });
        }

        public static void SendGameMessage(Dictionary<string, object> obnenixProfile, string templateId, Dictionary<string, string> argumentDic, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkMessage.SendGameMessage(" + templateId + ")");

            NZSessionRequest request = NZSessionRequest.SendGameMessageRequest(obnenixProfile, templateId, argumentDic);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                callback(result);
            });
        }

        /// <summary>
        /// Here image is a local file path that UploadGameImage reads from disk. The message
        /// request is built only inside the upload callback, so the two network steps always run in
        /// that order.
        /// </summary>
        public static void SendGameMessage(Dictionary<string, object> obnenixProfile, string templateId, string image, Dictionary<string, string> argumentDic, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkMessage.SendGameMessage(" + templateId + ", " + image + ")");

            KGObnenixTalk.UploadGameImage(image, delegate (NZResult uploadGameImageResult, string imageUrl) {
                if (uploadGameImageResult.isSuccess)
                {
                    // This writes into the caller's own dictionary, adding "image_url" or
                    // overwriting an existing one, so argumentDic must not be null. In the Editor
                    // the URL is the CDN base, then access_key, then a slash and the file name.
                    // Off the Editor it is the string passed back by the JS upload callback.
                    argumentDic["image_url"] = imageUrl;

                    NZSessionRequest request = NZSessionRequest.SendGameMessageRequest(obnenixProfile, templateId, argumentDic);
                    NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                        callback(result);
                    });
                }
                else
                {
                    // The message is not sent. The caller gets the upload's own result, for
                    // example KGAPIResponseParseException when the upload response lacks
                    // access_key or info.original.filename.
                    callback(uploadGameImageResult);
                }
            });
        }

        /// <summary>
        /// Same flow as SendInviteMessage, except that the target is a group chat dictionary rather
        /// than a friend profile.
        /// </summary>
        public static void SendGroupChatMessage(Dictionary<string, object> groupChat, string templateId, Dictionary<string, string> argumentDic, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkMessage.SendGroupChatMessage(" + templateId + ")");

            NZSessionRequest request = NZSessionRequest.SendGroupChatMessageRequest(groupChat, templateId, argumentDic);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                callback(result);
            });
        }

        /// <summary>
        /// The three "New" senders match their older counterparts step for step and differ only in
        /// the NZSessionRequest factory they call.
        /// </summary>
        public static void SendNewInviteMessage(Dictionary<string, object> obnenixProfile, string templateId, Dictionary<string, string> argumentDic, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkMessage.SendNewInviteMessage(" + templateId + ")");

            NZSessionRequest request = NZSessionRequest.SendNewInviteMessageRequest(obnenixProfile, templateId, argumentDic);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                callback(result);
            });
        }

        public static void SendNewGameMessage(Dictionary<string, object> obnenixProfile, string templateId, Dictionary<string, string> argumentDic, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkMessage.SendNewGameMessage(" + templateId + ")");

            NZSessionRequest request = NZSessionRequest.SendNewGameMessageRequest(obnenixProfile, templateId, argumentDic);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                callback(result);
            });
        }

        public static void SendNewGroupChatMessage(Dictionary<string, object> groupChat, string templateId, Dictionary<string, string> argumentDic, Action<NZResult> callback)
        {
            if (NZCore.instance.AssertCallback<NZResult>(NZCore.instance.isAuthorized, new NZResult(NZResult.NZResultCode.NotAuthorized), callback)) return;
            KGDebug.Debug("Impl.Obnenix.KGObnenixTalkMessage.SendNewGroupChatMessage(" + templateId + ")");

            NZSessionRequest request = NZSessionRequest.SendNewGroupChatMessageRequest(groupChat, templateId, argumentDic);
            NZCore.instance.SendRequest(request, delegate (NZResult result, Dictionary<string, object> content) {
                callback(result);
            });
        }
    }
}
