/*
 * Shows a restriction popup with a live countdown that presses confirm by itself when the
 * countdown runs out. InitializeUI works out a UTC expiry time from the minutes and seconds in
 * time_guide and starts the countdown coroutine. The coroutine redraws the remaining time once a
 * second. OnApplicationPause stops the coroutine and, on resume, starts it again from the stored
 * expiry time, so time that passes while paused is still counted.
 */
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MidaVex.Security.UI
{
    internal class PopupRestrictUI : BaseUI
    {
        internal static readonly string darkPopupPrefabPath = "Dark/Prefabs/PopupUI";
        internal static readonly string lightPopupPrefabPath = "Light/Prefabs/PopupUI";

        internal static readonly string darkInnerPopupPrefabPath = "Dark/Prefabs/InnerPopupUI";
        internal static readonly string lightInnerPopupPrefabPath = "Light/Prefabs/InnerPopupUI";

        private DateTime expireDate;
        private Action<ActionType, string> RequestAction;
        private PopupRestrictData uiData;

        private TextMeshProUGUI timeGuideText;
        private Coroutine coroutine;
        
        internal static GameObject InstantiateUI()
        {
            string prefabPath = SecurityUIManager.Instance.IsDarkTheme ? darkPopupPrefabPath : lightPopupPrefabPath;
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            return Instantiate(prefab);
        }

        /// <summary>
        /// Places an inner popup under the parent's Canvas without keeping its world position, so
        /// it takes on the parent's layout.
        /// </summary>
        internal static GameObject InstantiateUI(GameObject parent)
        {
            string prefabPath = SecurityUIManager.Instance.IsDarkTheme ? darkInnerPopupPrefabPath : lightInnerPopupPrefabPath;
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            return Instantiate(prefab, parent.transform.Find("Canvas"), false);
        }

        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            uiData = data as PopupRestrictData;
            RequestAction = action;

            string rootName = $"PopupRestrictLayout";
            // Only English uses a suffixed layout. For example, lang "en" gives
            // "PopupRestrictLayout_EN", and any other language gives the plain name.
            if (uiData.lang.ToLanguageType() == LanguageType.English)
            {
                rootName += $"_{uiData.lang.ToUpper()}";
            }

            // The full popup prefab has a Canvas child and the inner one does not, so the path is
            // prefixed only when that child exists.
            if (transform.Find("Canvas") != null)
            {
                rootName = $"Canvas/{rootName}";
            }

            Transform root = transform.Find(rootName);
            root.gameObject.SetActive(true);

            Transform contentLayout = root.Find("ContentLayout");

            TextMeshProUGUI detailText = contentLayout.Find("Content/Text").GetComponent<TextMeshProUGUI>();
            detailText.text = CreateRichText(uiData.content.text);

            // For example, 2 minutes and 30 seconds give 150 seconds, and the text first shows 02
            // and 30 with their labels.
            int totalSeconds = uiData.time_guide.min * 60 + uiData.time_guide.sec;
            expireDate = DateTime.UtcNow.AddSeconds(totalSeconds);

            timeGuideText = contentLayout.Find("TimeGuide/Text").GetComponent<TextMeshProUGUI>();
            timeGuideText.text = $"{CreateRichText(uiData.time_guide.text)}{uiData.time_guide.min.ToString("D2")}{uiData.time_guide.min_label} {uiData.time_guide.sec.ToString("D2")}{uiData.time_guide.sec_label}";
            
            Transform confirmButton = root.Find("Button");
            confirmButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.confirm.action.ToActionType(), null);
            });

            TextMeshProUGUI confirmText = confirmButton.Find("Text").GetComponent<TextMeshProUGUI>();
            confirmText.text = CreateRichText(uiData.confirm.text);

            CountDown();
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Pause events that arrive before a countdown has started are ignored.
            if (coroutine == null) return;

            if (!pauseStatus)
                CountDown();
            else
                StopCoroutine(coroutine);
        }

        /// <summary>
        /// The remaining time is truncated to whole seconds. After a resume past the expiry time it
        /// is negative, so the loop is skipped and confirm fires at once.
        /// </summary>
        private void CountDown()
        {
            DateTime now = DateTime.UtcNow;
            TimeSpan timeSpan = expireDate - now;
            coroutine = StartCoroutine(StartCountDown((int)timeSpan.TotalSeconds));

        }

        private IEnumerator StartCountDown(int remainTime)
        {
            // Counts from remainTime down to 0 inclusive, waiting one second after each redraw.
            // The confirm action therefore fires about one second after 00:00 is shown.
            while (remainTime >= 0)
            {
                int minute = (remainTime / 60);
                int second = (remainTime % 60);

                timeGuideText.text = $"{CreateRichText(uiData.time_guide.text)}{minute.ToString("D2")}{uiData.time_guide.min_label} {second.ToString("D2")}{uiData.time_guide.sec_label}";

                remainTime--;
                yield return new WaitForSeconds(1f);
            }

            RequestAction(uiData.confirm.action.ToActionType(), null);
        }
    }
}
