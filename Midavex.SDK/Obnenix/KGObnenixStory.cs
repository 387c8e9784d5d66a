using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.SDK.Internal;
using System;
using System.Collections.Generic;

namespace Midavex.SDK.Obnenix
{
    /// <summary>
    /// 카카오스토리 기능을 제공한다.
    /// </summary>
    public sealed class KGObnenixStory
    {
        private static void _IsObnenixStoryUser(Action<KGResult, bool> callback)
        {
            bool isObnenixStoryUser = false;
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.Obnenix.KGObnenixStory.IsObnenixStoryUser((result, isEnable) =>
                {
                    callback?.Invoke(new KGResult(result), isEnable);
                });
            }
            else
            {
                InterfaceBroker.RequestAsync("Zinny://ObnenixStory.isObnenixStoryUser",
                () => {
                    var param = new Dictionary<string, object>();
                    return param;
                },
                content => {
                    isObnenixStoryUser = (bool)content["isObnenixStoryUser"];
                },
                result => {
                    callback?.Invoke(result, isObnenixStoryUser);
                }
                );
            }
        }
        /// <summary>
        /// 현재 로그인된 사용자가 카카오스토리가 가능한지를 조회한다.
        /// 이용자의 카카오톡 연결 계정이 카카오스토리 미가입 이용자이면, 카카오스토리 가입 유도 및 설치 유도 후 웹뷰(iOS) 또는 브라우저(Android)로 가입 진행. 연령 확인을 해야 하는 만 14세 미만 이용자인 경우 연령 확인 후 가입여부를 조회한다. 연령 확인은 법정 대리인 보호자의 휴대폰 번호 또는 이메일 인증으로 진행하며 유효기간 내에는 별도의 인증 없이 구강게임 로그인 후 카카오스토리 가입여부를 조회할 수 있다.
        /// </summary>
        /// <param name="callback">카카오스토보리 가능 여부 조회에 대한 처리 결과를 인자값으로 하는 콜백 Action 객체. 필수</param>
        public static void IsObnenixStoryUser(KGResultWithIsObnenixStoryUserValueCallback callback)
        {
            _IsObnenixStoryUser((x, y) => { callback(x, y); });
        }
        
        
        private static void _PostStory(string templateId, string content, Action<KGResult> callback)
        {
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                Midavex.Impl.Obnenix.KGObnenixStory.PostStory(templateId, content, result =>
                {
                    callback?.Invoke(new KGResult(result));
                });
            }
            else
            {
                InterfaceBroker.RequestAsync("Zinny://ObnenixStory.postStory",
                () => {
                    var param = new Dictionary<string, object>();
                    param.Add("templateId", templateId);
                    param.Add("content", content);
                    return param;
                },
                result => {
                    callback?.Invoke(result);
                }
                );
            }
        }
        /// <summary>
        /// 템플릿 ID로 게시물을 포스팅한다.
        /// </summary>
        /// <param name="templateId">템플릿 ID</param>
        /// <param name="content">변수값이 정의된 실제 스트링</param>
        /// <param name="callback">카카오스토리 포스트 결과에 대한 처리 결과 콜백 Action 객체. 필수</param>
        public static void PostStory(string templateId, string content, KGResultCallback callback)
        {
            _PostStory(templateId, content, x => { callback(x); });
        }
        
        
        private static void _PostCustomStory(UnityEngine.Texture2D image, string content, Action<KGResult> callback)
        {
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                var saved = KGTextureUtil.SaveTexture(image);
                Impl.Internal.NZCore.instance.asyncManager.RunAsync(()=> {
                    KGDebug.Verbose("texture will be disposed in 10 secs..." + saved.path);
                    saved.Dispose();
                }, 10);
                Midavex.Impl.Obnenix.KGObnenixStory.PostCustomStory(saved.path, content, result =>
                {
                    callback?.Invoke(new KGResult(result));
                });
            }
            else
            {
                InterfaceBroker.RequestAsync("Zinny://ObnenixStory.postCustomStory",
                () => {
                    var saved = KGTextureUtil.SaveTexture(image);
                    Base.Unity.KGAsyncManager.instance.RunAsync(()=> {
                        KGDebug.Verbose("texture will be disposed in 10 secs..." + saved.path);
                        System.Threading.Thread.Sleep (10000);
                        saved.Dispose();
                    });
                    var param = new Dictionary<string, object>();
                    param.Add("image", saved.path);
                    param.Add("content", content);
                    return param;
                },
                result => {
                    callback?.Invoke(result);
                }
                );
            }
        }
        /// <summary>
        /// 사용자 정의 스토리를 포스팅한다.
        /// </summary>
        /// <param name="image">이미지</param>
        /// <param name="content">카카오 스토리 본문</param>
        /// <param name="callback">카카오스토리 포스트 결과에 대한 처리 결과 콜백 Action 객체. 필수</param>
        public static void PostCustomStory(UnityEngine.Texture2D image, string content, KGResultCallback callback)
        {
            if (image == null) KGDebug.Error("KGObnenixStory::PostCustomStory - texture == null");
            _PostCustomStory(image, content, x => { callback(x); });
        }
	}
}
