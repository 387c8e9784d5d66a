using Midavex.Base;
using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Midavex.SDK.Obnenix {

public sealed class KGObnenixTalkMessage {

// @cond
	private static void _ShowAllowMessageSettingView(System.Action<KGResult, bool> callback) {
	    if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
	        bool isAllowedMessage = false;
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://ObnenixTalkMessage.showAllowMessageSettingView",
	            req : () => {
	                return new Dictionary<string, object> {
	                };
	            },
	            res : (content) => {
	                isAllowedMessage = (bool)content["isAllowedMessage"];
	            },
	            next : (result) =>  {
	                callback?.Invoke(result, isAllowedMessage);
	            }
	        );
	    }
	    else {
	        callback.Invoke(new KGResult(KGResultCode.NotSupported, "Not Supported on Editor / Webgl."), false);
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko">카카오톡 메시지 전송을 위해 필요한 사용자 동의 진행. 카카오톡 메시지 전송을 진행중이 아닐 때만 호출 가능.</para>
    /// <para lang="en">Proceed with user consent required to send ObnenixTalk messages. Can only be called while sending ObnenixTalk messages is not in progress.</para>
    /// </summary>
    public static void ShowAllowMessageSettingView(KGResultWithMessageAllowedValueCallback callback) {
        _ShowAllowMessageSettingView((a, b) => {
            callback.Invoke(a, b);
        });
    }

// @cond
	private static void _SendInviteMessage(KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
	        Midavex.Impl.Obnenix.KGObnenixTalkMessage.SendInviteMessage(obnenixProfile.AsDictionary(), templateId, FormatArgs(argumentDic), (result) => {
	            callback?.Invoke(new KGResult(result));
	        });
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://ObnenixTalkMessage.sendInviteMessage",
	            req : () => {
	                return new Dictionary<string, object> {
	                    {  "obnenixProfile" , obnenixProfile.AsDictionary() },
	                    {  "templateId" , templateId },
	                    {  "argumentDic" , FormatArgs(argumentDic) },
	                };
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko">카카오톡 초대메시지를 발송합니다.</para>
    /// <para lang="en">Send ObnenixTalk invitation message.</para>
    ///
    /// <para lang="ko">@details 사용 가능한 템플릿 ID는 카카오 디벨로퍼스 사이트에서 확인할 수 있습니다.</para><para lang="en">@details Available template IDs can be found on the Obnenix developers site.</para>
    /// <para lang="ko">@see https://developers.obnenix.com/console/app 에서 등록 절차를 참고해 주세요.</para><para lang="en">@see https://developers.obnenix.com/console/app Please refer to the registration procedure on the site.</para>
    /// </summary>
    /// <param name="obnenixProfile">
    /// <para lang="ko">친구 정보</para>
    /// <para lang="en">friend info</para>
    /// </param>
    /// <param name="templateId">
    /// <para lang="ko">템플릿 ID</para>
    /// <para lang="en">template id</para>
    /// </param>
    /// <param name="argumentDic">
    /// <para lang="ko">치환 인자</para>
    /// <para lang="en">argument dic</para>
    /// </param>
    [Obsolete("SendInviteMessage is deprecated, please use SendNewInviteMessage instead.")]
    public static void SendInviteMessage(KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, KGResultCallback callback) {
        _SendInviteMessage(obnenixProfile, templateId, argumentDic, (a) => {
            if (callback != null) callback.Invoke(a);
        });
    }

// @cond
	private static void _SendGameMessage(KGObnenixProfile obnenixProfile, string templateId, UnityEngine.Texture2D image, Dictionary<string, object> argumentDic, System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
	        Midavex.Impl.Obnenix.KGObnenixTalkMessage.SendGameMessage(obnenixProfile.AsDictionary(), templateId, FormatArgs(argumentDic), (result) => {
	            callback?.Invoke(new KGResult(result));
	        });
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://ObnenixTalkMessage.sendGameMessage",
	            req : () => {
	                var args = new Dictionary<string, object> {
	                    {  "obnenixProfile" , obnenixProfile.AsDictionary() },
	                    {  "templateId" , templateId },
	                    {  "argumentDic" , FormatArgs(argumentDic) },
	                };
	                if (image != null) {
	                    var saved = Base.Unity.KGTextureUtil.SaveTexture(image);
	                    Base.Unity.KGAsyncManager.instance.RunAsync(() => {
	                        KGDebug.Verbose("texture will be disposed in 10 secs..." + saved.path);
	                        System.Threading.Thread.Sleep(10000);
	                        saved.Dispose();
	                    });
	                    args["image"] = saved.path;
	                }
	                return args;
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko">카카오톡 게임메시지를 발송합니다.</para>
    /// <para lang="en">Send ObnenixTalk game message.</para>
    ///
    /// <para lang="ko">@details 사용 가능한 템플릿 ID는 카카오 디벨로퍼스 사이트에서 확인할 수 있습니다.</para><para lang="en">@details Available template IDs can be found on the Obnenix developers site.</para>
    /// <para lang="ko">@see https://developers.obnenix.com/console/app 에서 등록 절차를 참고해 주세요.(단축 URL은 Kakao에 등록된 도메인만 사용 가능)</para><para lang="en">@see https://developers.obnenix.com/console/app Please refer to the registration procedure of the site (Short URL can only be used with domains registered in Obnenix)</para>
    /// </summary>
    /// <param name="obnenixProfile">
    /// <para lang="ko">친구 정보</para>
    /// <para lang="en">friend info</para>
    /// </param>
    /// <param name="templateId">
    /// <para lang="ko">템플릿 ID</para>
    /// <para lang="en">template id</para>
    /// </param>
    /// <param name="argumentDic">
    /// <para lang="ko">치환 인자</para>
    /// <para lang="en">argument dic</para>
    /// </param>
    [Obsolete("SendGameMessage is deprecated, please use SendNewGameMessage instead.")]
    public static void SendGameMessage(KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, KGResultCallback callback) {
        _SendGameMessage(obnenixProfile, templateId, null, argumentDic, (a) => {
            if (callback != null) callback.Invoke(a);
        });
    }

    /// <summary>
    /// <para lang="ko">카카오톡 게임메시지를 발송합니다.</para>
    /// <para lang="en">Send ObnenixTalk game message.</para>
    ///
    /// <para lang="ko">@details 사용 가능한 템플릿 ID는 카카오 디벨로퍼스 사이트에서 확인할 수 있습니다.</para><para lang="en">@details Available template IDs can be found on the Obnenix developers site.</para>
    /// <para lang="ko">@see https://developers.obnenix.com/console/app 에서 등록 절차를 참고해 주세요.(단축 URL은 Kakao에 등록된 도메인만 사용 가능)</para><para lang="en">@see https://developers.obnenix.com/console/app Please refer to the registration procedure of the site (Short URL can only be used with domains registered in Obnenix)</para>
    /// </summary>
    /// <param name="obnenixProfile">
    /// <para lang="ko">친구 정보</para>
    /// <para lang="en">friend info</para>
    /// </param>
    /// <param name="templateId">
    /// <para lang="ko">템플릿 ID</para>
    /// <para lang="en">template id</para>
    /// </param>
    /// <param name="image">
    /// <para lang="ko">메시지에 표시할 이미지</para>
    /// <para lang="en">메시지에 표시할 이미지</para>
    /// </param>
    /// <param name="argumentDic">
    /// <para lang="ko">치환 인자</para>
    /// <para lang="en">argument dic</para>
    /// </param>
    [Obsolete("SendGameMessage is deprecated, please use SendNewGameMessage instead.")]
    public static void SendGameMessage(KGObnenixProfile obnenixProfile, string templateId, UnityEngine.Texture2D image, Dictionary<string, object> argumentDic, KGResultCallback callback) {
        if (image == null)
            KGDebug.Error("KGObnenixTalkMessage::SendGameMessage - image == null");

        _SendGameMessage(obnenixProfile, templateId, image, argumentDic, (a) => {
            if (callback != null) callback.Invoke(a);
        });
    }

// @cond
	private static void _SendGroupMessage(KGObnenixTalkGroupChat groupChat, string templateId, Dictionary<string, object> argumentDic, System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
	        Midavex.Impl.Obnenix.KGObnenixTalkMessage.SendGroupChatMessage(groupChat.AsDictionary(), templateId, FormatArgs(argumentDic), (result) => {
	            callback?.Invoke(new KGResult(result));
	        });
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://ObnenixTalkMessage.sendGroupChatMessage",
	            req : () => {
	                return new Dictionary<string, object> {
	                    {  "groupChat" , groupChat.AsDictionary() },
	                    {  "templateId" , templateId },
	                    {  "argumentDic" , FormatArgs(argumentDic) },
	                };
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko">카카오톡 오픈채팅 상단에 메시지 카드 전송.</para>
    /// <para lang="en">Send a message card at the top of ObnenixTalk Open Chat.</para>
    /// <para lang="ko">@see https://developers.obnenix.com/console/app 에서 등록 절차를 참고해 주세요.(단축 URL은 Kakao에 등록된 도메인만 사용 가능)</para><para lang="en">@see https://developers.obnenix.com/console/app Please refer to the registration procedure of the site (Short URL can only be used with domains registered in Obnenix)</para>
    /// </summary>
    /// <param name="groupChat">
    /// <para lang="ko">오픈채팅 정보</para>
    /// <para lang="en">openChat info</para>
    /// </param>
    /// <param name="templateId">
    /// <para lang="ko">오픈채팅용 템플릿 ID</para>
    /// <para lang="en">template id for openChat</para>
    /// </param>
    /// <param name="argumentDic">
    /// <para lang="ko">치환 인자</para>
    /// <para lang="en">argument dic</para>
    /// </param>
    [Obsolete("SendGroupChatMessage is deprecated, please use SendNewGroupChatMessage instead.")]
    public static void SendGroupChatMessage(KGObnenixTalkGroupChat groupChat, string templateId, Dictionary<string, object> argumentDic, KGResultCallback callback) {
        _SendGroupMessage(groupChat, templateId, argumentDic, (a) => {
            if (callback != null) callback.Invoke(a);
        });
    }

// @cond
	private static void _SendNewInviteMessage(KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
	        Midavex.Impl.Obnenix.KGObnenixTalkMessage.SendNewInviteMessage(obnenixProfile.AsDictionary(), templateId, FormatArgs(argumentDic), (result) => {
	            callback?.Invoke(new KGResult(result));
	        });
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://ObnenixTalkMessage.sendNewInviteMessage",
	            req : () => {
	                return new Dictionary<string, object> {
	                    {  "obnenixProfile" , obnenixProfile.AsDictionary() },
	                    {  "templateId" , templateId },
	                    {  "argumentDic" , FormatArgs(argumentDic) },
	                };
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko">카카오톡 초대메시지를 발송합니다.</para>
    /// <para lang="en">Send ObnenixTalk invitation message.</para>
    /// <para lang="ko">@see https://developers.obnenix.com/console/app 에서 등록 절차를 참고해 주세요.</para><para lang="en">@see https://developers.obnenix.com/console/app Please refer to the registration procedure on the site.</para>
    /// </summary>
    /// <param name="obnenixProfile">
    /// <para lang="ko">친구 정보</para>
    /// <para lang="en">friend info</para>
    /// </param>
    /// <param name="templateId">
    /// <para lang="ko">템플릿 ID</para>
    /// <para lang="en">template id</para>
    /// </param>
    /// <param name="argumentDic">
    /// <para lang="ko">치환 인자</para>
    /// <para lang="en">argument dic</para>
    /// </param>
    public static void SendNewInviteMessage(KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, KGResultCallback callback) {
        _SendNewInviteMessage(obnenixProfile, templateId, argumentDic, (a) => {
            if (callback != null) callback.Invoke(a);
        });
    }

// @cond
	private static void _SendNewGameMessage(KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
	        Midavex.Impl.Obnenix.KGObnenixTalkMessage.SendNewGameMessage(obnenixProfile.AsDictionary(), templateId, FormatArgs(argumentDic), (result) => {
	            callback?.Invoke(new KGResult(result));
	        });
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://ObnenixTalkMessage.sendNewGameMessage",
	            req : () => {
	                return new Dictionary<string, object> {
	                    {  "obnenixProfile" , obnenixProfile.AsDictionary() },
	                    {  "templateId" , templateId },
	                    {  "argumentDic" , FormatArgs(argumentDic) },
	                };
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko">카카오톡 게임메시지를 발송합니다.</para>
    /// <para lang="en">Send ObnenixTalk game message.</para>
    /// <para lang="ko">@see https://developers.obnenix.com/console/app 에서 등록 절차를 참고해 주세요.(단축 URL은 Kakao에 등록된 도메인만 사용 가능)</para><para lang="en">@see https://developers.obnenix.com/console/app Please refer to the registration procedure of the site (Short URL can only be used with domains registered in Obnenix)</para>
    /// </summary>
    /// <param name="obnenixProfile">
    /// <para lang="ko">친구 정보</para>
    /// <para lang="en">friend info</para>
    /// </param>
    /// <param name="templateId">
    /// <para lang="ko">템플릿 ID</para>
    /// <para lang="en">template id</para>
    /// </param>
    /// <param name="argumentDic">
    /// <para lang="ko">치환 인자</para>
    /// <para lang="en">argument dic</para>
    /// </param>
    public static void SendNewGameMessage(KGObnenixProfile obnenixProfile, string templateId, Dictionary<string, object> argumentDic, KGResultCallback callback) {
        _SendNewGameMessage(obnenixProfile, templateId, argumentDic, (a) => {
            if (callback != null) callback.Invoke(a);
        });
    }

// @cond
	private static void _SendNewGroupMessage(KGObnenixTalkGroupChat groupChat, string templateId, Dictionary<string, object> argumentDic, System.Action<KGResult> callback) {
	    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
	        Midavex.Impl.Obnenix.KGObnenixTalkMessage.SendNewGroupChatMessage(groupChat.AsDictionary(), templateId, FormatArgs(argumentDic), (result) => {
	            callback?.Invoke(new KGResult(result));
	        });
	    }
	    else {
	        InterfaceBroker.RequestAsync(
	            endPoint : "Zinny://ObnenixTalkMessage.sendNewGroupChatMessage",
	            req : () => {
	                return new Dictionary<string, object> {
	                    {  "groupChat" , groupChat.AsDictionary() },
	                    {  "templateId" , templateId },
	                    {  "argumentDic" , FormatArgs(argumentDic) },
	                };
	            },
	            next : (result) =>  {
	                callback?.Invoke(result);
	            }
	        );
	    }
	}

// @endcond

    /// <summary>
    /// <para lang="ko">카카오톡 오픈채팅 상단에 메시지 카드 전송.</para>
    /// <para lang="en">Send a message card at the top of ObnenixTalk Open Chat.</para>
    /// <para lang="ko">@see https://developers.obnenix.com/console/app 에서 등록 절차를 참고해 주세요.(단축 URL은 Kakao에 등록된 도메인만 사용 가능)</para><para lang="en">@see https://developers.obnenix.com/console/app Please refer to the registration procedure of the site (Short URL can only be used with domains registered in Obnenix)</para>
    /// </summary>
    /// <param name="groupChat">
    /// <para lang="ko">오픈채팅 정보</para>
    /// <para lang="en">openChat info</para>
    /// </param>
    /// <param name="templateId">
    /// <para lang="ko">오픈채팅용 템플릿 ID</para>
    /// <para lang="en">template id for openChat</para>
    /// </param>
    /// <param name="argumentDic">
    /// <para lang="ko">치환 인자</para>
    /// <para lang="en">argument dic</para>
    /// </param>
    public static void SendNewGroupChatMessage(KGObnenixTalkGroupChat groupChat, string templateId, Dictionary<string, object> argumentDic, KGResultCallback callback) {
        _SendNewGroupMessage(groupChat, templateId, argumentDic, (a) => {
            if (callback != null) callback.Invoke(a);
        });
    }

// @cond
	private static Dictionary<string, string> FormatArgs(Dictionary<string, object> args) {
	    if (args == null)
	        return new Dictionary<string, string>();
	    else if (UnityEngine.Application.platform == RuntimePlatform.Android) {
	        var rt = new Dictionary<string, string>();
	        foreach (var x in args) {
	            if (!x.Key.StartsWith("$"))
	                rt["${" + x.Key + "}"] = x.Value.ToString();
	            else
	                rt[x.Key] = x.Value.ToString();
	        }
	        return rt;
	    }
	    else
	        return args.ToDictionary(x => x.Key, y => y.Value.ToString());
	}

// @endcond
}
} // namespace Midavex.SDK.Obnenix
