/*
 * Spinner element that rotates an inner circle through a callback re-scheduled about every 16 ms.
 * Each step advances the angle by elapsed editor time multiplied by the rotation speed.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace MidaVex.Setting.UI
{
    internal class SdkLoadingCircle : VisualElement
    {
        static readonly string s_LoadingCircleContainerClassName = "loading-circle-container";
        static readonly string s_LoadingCircleClassName = "loading-circle";
        VisualElement loadingCircle;
        /// <summary>
        /// Editor time of the previous step; the constructor sets it so the first step measures
        /// from creation.
        /// </summary>
        double lastRotationTime;
        /// <summary>
        /// Degrees per second.
        /// </summary>
        float rotationSpeed = 240f;

        public SdkLoadingCircle()
        {
            AddToClassList(s_LoadingCircleContainerClassName);
            
            loadingCircle = new VisualElement();
            loadingCircle.AddToClassList(s_LoadingCircleClassName);

            lastRotationTime = EditorApplication.timeSinceStartup;

            ScheduleRotation();

            Add(loadingCircle);
        }

        /// <summary>
        /// Visual Element의 스케쥴러를 이용해 회전시킵니다.
        /// </summary>
        void ScheduleRotation()
        {
            loadingCircle.schedule.Execute(() =>
            {
                double currentTime = EditorApplication.timeSinceStartup;
                // Using measured time keeps the speed steady if callbacks come late; for example,
                // 0.016 s at 240 gives 3.84 degrees.
                float deltaTime = (float)(currentTime - lastRotationTime);
                lastRotationTime = currentTime;

                float rotationIncrement = rotationSpeed * deltaTime;
                float currentRotation = loadingCircle.resolvedStyle.rotate.angle.value;

                float newRotation = currentRotation + rotationIncrement;
                // Keeps the angle within one turn; for example, 358 + 3.84 = 361.84 wraps to 1.84.
                newRotation %= 360f;

                loadingCircle.style.rotate = new StyleRotate(new Rotate(Angle.Degrees(newRotation)));

                // 재귀
                ScheduleRotation();
            }).StartingIn(16); // 16 ms 마다 작성
        }
    }
}
