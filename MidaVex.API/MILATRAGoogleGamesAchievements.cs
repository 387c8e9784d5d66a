using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity.InterfaceBroker;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

#pragma warning disable CS1591

namespace MidaVex.API
{
    /**
	 * 도전과제 관련 기능
	 * @since 2015. 04. 15.
	 */
    public sealed class MILATRAGoogleGamesAchievements
    {
        /**
		 * 주어진 achievement를 완료 처리.
		 * @param id achievement의 구글 play game 관리 페이지에 등록된 id.
		 *
		 * @since 2015. 04. 15.
		 */
        public static void Unlock(String id)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://GoogleGamesAchievements.unlock",
                () =>
                {
                    return new Dictionary<string, object> {
						{ "id", (Object) id },
					};
                },
                null);
        }

        /**
		 * 주어진 HIDDEN achievement를 REVEALED 상태로 전환.
		 * @param id achievement의 구글 play game 관리 페이지에 등록된 id.
		 * @since 2015. 04. 15.
		 */
        public static void Reveal(String id)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://GoogleGamesAchievements.reveal",
                () =>
                {
                    return new Dictionary<string, object> {
						{ "id", (Object) id },
					};
                },
                null);
        }

        /**
		 * 주어진 achievement의 진행 steps를 주어진 개수만큼 증가.
		 *
		 * @param id achievement의 구글 play game 관리 페이지에 등록된 id.
		 * @param numSteps 증가시킬 steps 개수.
		 * @since 2015. 04. 15.
		 */
        public static void Increment(String id, int numSteps)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://GoogleGamesAchievements.increment",
                () =>
                {
                    return new Dictionary<string, object> {
						{ "id", (Object) id },
						{ "numSteps", (Object) numSteps },
					};
                },
                null);
        }

        /**
		 * 주어진 achievement의 진행 steps를 설정.
		 * @param id achievement의 구글 play game 관리 페이지에 등록된 id.
		 * @param numSteps 설정할 steps 개수.
		 * @since 2015. 04. 15.
		 */
        public static void SetSteps(String id, int numSteps)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://GoogleGamesAchievements.setSteps",
                () =>
                {
                    return new Dictionary<string, object> {
						{ "id", (Object) id },
						{ "numSteps", (Object) numSteps },
					};
                },
                null);
        }

        /**
		 * achievement UI 보여줌.
		 * @since 2015. 04. 15.
		 *
		 */
        public static void ShowAchievementView()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }

            BrokerManager.RequestAsync(
                "Tube://GoogleGamesAchievements.showAchievementView",
                () =>
                {
                    return new Dictionary<string, object> { };
                },
                null);
        }
    }
}
