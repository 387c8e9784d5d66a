using System;
using System.Collections.Generic;
using Midavex.SDK.Internal;

namespace Midavex.SDK
{
    /// <summary>
    /// 업적에 대한 기능을 제공하는 class
    /// </summary>
    public sealed class KGGoogleGamesAchievements
    {
        /// <summary>
        /// <para>업적을 공개 상태로 변경합니다. </para>
        /// <para> 공개 상태로 변경된 업적은 Google Play 게임의 업적 목록에 표시 된다.</para>
        /// </summary>
        /// <param name="id">변경할 공개 상태의 업적 ID </param>
        /// <returns>업적 호출 Result</returns>
        static KGResult _Reveal(string id)
        {
            using (new Midavex.Internal.Logger())
            {
                return InterfaceBroker.Request("Valrinor://GoogleGamesAchievements.reveal", delegate
                {
                    var request = new Dictionary<string, object>();
                    request.Add("id", id);
                    return request;
                }).Acquire();
            }
        }

        /// <summary>
        /// <para>업적을 공개 상태로 변경합니다. </para>
        /// <para> 공개 상태로 변경된 업적은 Google Play 게임의 업적 목록에 표시 된다.</para>
        /// </summary>
        /// <param name="id">변경할 공개 상태의 업적 ID </param>
        public static void Reveal(string id)
        {
            Async.RunAsync(delegate { return _Reveal(id); }, delegate(KGResult _)
            {
            });
        }

        /// <summary>
        /// <para>강제로 업적 달성 상태로 변경합니다. </para>
        /// <para>App Store Connect, Google Play Console 상에서 설정된 목표에 도달하지 않더라도 강제로 달성된 상태로 변경시킨다.</para>
        /// </summary>
        /// <param name="id">달성할 업적 ID</param>
        /// <returns>업적 호출 Result</returns>
        static KGResult _Unlock(string id)
        {
            using (new Midavex.Internal.Logger())
            {
                return InterfaceBroker.Request("Valrinor://GoogleGamesAchievements.unlock", delegate
                {
                    var request = new Dictionary<string, object>();
                    request.Add("id", id);
                    return request;
                }).Acquire();
            }
        }

        /// <summary>
        /// <para>강제로 업적 달성 상태로 변경합니다. </para>
        /// <para>App Store Connect, Google Play Console 상에서 설정된 목표에 도달하지 않더라도 강제로 달성된 상태로 변경시킨다.</para>
        /// </summary>
        /// <param name="id">달성할 업적 ID</param>
        public static void Unlock(string id)
        {
            Async.RunAsync(delegate { return _Unlock(id); }, delegate(KGResult _)
            {
            });
        }

        /// <summary>
        /// <para>누적형 업적의 진행도를 설정한 값만큼 증가시킨다</para>
        /// </summary>
        /// <param name="id">대상 업적 ID</param>
        /// <param name="numSteps">누적할 단계</param>
        /// <returns>업적 호출 Result</returns>
        static KGResult _Increment(string id, int numSteps)
        {
            using (new Midavex.Internal.Logger())
            {
                return InterfaceBroker.Request("Valrinor://GoogleGamesAchievements.increment",
                    delegate
                    {
                        var request = new Dictionary<string, object>();
                        request.Add("id", id);
                        request.Add("numSteps", numSteps);
                        return request;
                    }).Acquire();
            }
        }

        /// <summary>
        /// <para>누적형 업적의 진행도를 설정한 값만큼 증가시킨다</para>
        /// </summary>
        /// <param name="id">대상 업적 ID</param>
        /// <param name="numSteps">누적할 단계</param>
        public static void Increment(string id, int numSteps)
        {
            Async.RunAsync(delegate { return _Increment(id, numSteps); }, delegate(KGResult _)
            {
            });
        }

        /// <summary>
        /// <para>누적형 업적의 현재 진행도를 설정된 목표 수치에 도달한 값을 기준으로 정수로 표현되는 값으로 설정합니다.</para>
        /// </summary>
        /// <param name="id">대상 업적 ID</param>
        /// <param name="numSteps">목표로 하는 진행도 </param>
        /// <returns>업적 호출 Result</returns>
        static KGResult _SetSteps(string id, int numSteps)
        {
            using (new Midavex.Internal.Logger())
            {
                return InterfaceBroker.Request("Valrinor://GoogleGamesAchievements.setSteps",
                    delegate
                    {
                        var request = new Dictionary<string, object>();
                        request.Add("id", id);
                        request.Add("numSteps", numSteps);
                        return request;
                    }).Acquire();
            }
        }

        /// <summary>
        /// <para>누적형 업적의 현재 진행도를 설정된 목표 수치에 도달한 값을 기준으로 정수로 표현되는 값으로 설정합니다.</para>
        /// </summary>
        /// <param name="id">대상 업적 ID</param>
        /// <param name="numSteps">목표로 하는 진행도 </param>
        public static void SetSteps(string id, int numSteps)
        {
            Async.RunAsync(delegate { return _SetSteps(id, numSteps); }, delegate(KGResult _)
            {
            });
        }

        /// <summary>
        /// <para>업적 목록 화면으로 이동합니다.</para>
        /// </summary>
        /// <returns>업적 호출 Result</returns>
        static KGResult _ShowAchievementView()
        {
            using (new Midavex.Internal.Logger())
            {
                return InterfaceBroker.Request("Valrinor://GoogleGamesAchievements.showAchievementView", delegate
                {
                    var request = new Dictionary<string, object>();
                    return request;
                }).Acquire();
            }
        }

        /// <summary>
        /// <para>업적 목록 화면으로 이동합니다.</para>
        /// </summary>
        public static void ShowAchievementView()
        {
            Async.RunAsync(delegate { return _ShowAchievementView(); }, delegate(KGResult _)
            {
            });
        }
    }
}
