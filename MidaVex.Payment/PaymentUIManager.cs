/*
 * Keeps a single shared instance that caches the UI theme and tracks one processing popup. Opening
 * fetches the popup text from MILATRAInternal, converts it to ProcessingPopupData, and queues the
 * popup's creation on the main thread. Closing queues destruction of the most recently opened
 * popup.
 */
using System;
using UnityEngine;
using MidaVex.API;
using MidaVex.Core;
using MidaVex.Core.Unity;
using MidaVex.Payment.UI;
using MidaVex.Payment.Data;

namespace MidaVex.Payment
{
    internal sealed class PaymentUIManager
    {
        private static readonly string TAG = "PaymentUIManager";
        private static readonly PaymentUIManager _instance = new();
        public static PaymentUIManager Instance => _instance;

        private string theme = null;
        /// <summary>
        /// Loaded lazily from MILATRAInternal.Theme on first read and cached afterwards. If that
        /// source returns null, the value is fetched again on the next read.
        /// </summary>
        public string Theme
        {
            get 
            {
                if (theme != null)
                {
                    return theme;
                }
                
                theme = MILATRAInternal.Theme;
                GameLog.Debug(TAG, $"Theme loaded: {theme}");
                
                return theme;
            }
        }

        public bool IsDarkTheme => Theme.Equals(MILATRATheme.Dark.ToLowerString(), StringComparison.OrdinalIgnoreCase);

        #region ProcessingPopup
        /// <summary>
        /// Only the latest popup is kept. The field is not cleared on close, but once Unity
        /// destroys the object it compares equal to null, so a second close takes the warning
        /// branch.
        /// </summary>
        private ProcessingPopupUI processingPopupUI;

        internal void CloseProcessingPopup()
        {
            GameLog.Debug(TAG, "CloseProcessingPopup");

            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                if (processingPopupUI != null)
                {
                    processingPopupUI.CloseUI();
                    GameLog.Debug(TAG, "ProcessingPopup closed");
                }
                else
                {
                    GameLog.Warning(TAG, "ProcessingPopup is already null");
                }
            });
        }

        internal bool OpenProcessingPopup(Action closeAction, bool buttonInteractable = true)
        {
            GameLog.Debug(TAG, "OpenProcessingPopup");

            var dictionary = MILATRAInternal.WaitPaymentForEngineUI();
            if (dictionary == null)
            {
                GameLog.Error(TAG, "Failed to fetch ProcessingPopup data");
                return false;
            }

            // The dictionary goes through JSON because JsonUtility cannot read a Dictionary
            // directly. Fields missing from the data stay null.
            string json = JsonUtil.ObjectToJson(dictionary);
            ProcessingPopupData data = JsonUtility.FromJson<ProcessingPopupData>(json);

            // Unity objects must be created on the main thread, so creation is queued. The method
            // returns true before the popup actually exists.
            AsyncManager.Instance.QueueOnMainThread(() =>
            {
                GameObject popupObj = ProcessingPopupUI.InstantiateUI();
                // The component is added at runtime, so the prefab itself does not need to carry
                // it.
                ProcessingPopupUI uiComponent = popupObj.AddComponent<ProcessingPopupUI>();
                uiComponent.InitializeUI(data, closeAction, buttonInteractable);
                processingPopupUI = uiComponent;
                GameLog.Debug(TAG, "ProcessingPopup opened");
            });

            return true;
        }
        #endregion
    }
}
