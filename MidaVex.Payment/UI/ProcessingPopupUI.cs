/*
 * Builds the processing popup from a theme-specific prefab in Resources. InitializeUI fills in the
 * title, content and button text by fixed child paths and wires the button to the caller's close
 * action. CloseUI destroys the popup's whole GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MidaVex.Payment.Data;

namespace MidaVex.Payment.UI
{
    internal class ProcessingPopupUI : MonoBehaviour
    {
        internal static readonly string darkPopupPrefabPath = "Dark/Prefabs/ProcessingPopup";
        internal static readonly string lightPopupPrefabPath = "Light/Prefabs/ProcessingPopup";

        internal static GameObject InstantiateUI()
        {
            // The dark or light prefab is chosen from PaymentUIManager's theme, and the paths are
            // relative to a Resources folder.
            string path = PaymentUIManager.Instance.IsDarkTheme ? darkPopupPrefabPath : lightPopupPrefabPath;
            GameObject prefab = Resources.Load<GameObject>(path);

            return Instantiate(prefab);
        }

        /// <summary>
        /// Expects the hierarchy Canvas/PopupLayout containing MessageLayout/Title/Text,
        /// MessageLayout/Content/Text and Button/Text. A missing child makes Find return null, and
        /// the next GetComponent call then throws.
        /// </summary>
        internal void InitializeUI(ProcessingPopupData uiData, Action closeAction, bool buttonInteractable = true)
        {
            Transform layout = transform.Find("Canvas/PopupLayout");
            Transform messageLayout = layout.Find("MessageLayout");
            
            TextMeshProUGUI titleText = messageLayout.Find("Title/Text").GetComponent<TextMeshProUGUI>();
            titleText.text = uiData.title;

            TextMeshProUGUI contentText = messageLayout.Find("Content/Text").GetComponent<TextMeshProUGUI>();
            contentText.text = uiData.content;

            Transform buttonLayout = layout.Find("Button");
            Button closeButton = buttonLayout.GetComponent<Button>();
            closeButton.interactable = buttonInteractable;
            // The button does not close the popup itself; what happens on click depends entirely
            // on closeAction.
            closeButton.onClick.AddListener(() => 
            {
                closeAction?.Invoke();
            });

            TextMeshProUGUI buttonText = buttonLayout.Find("Text").GetComponent<TextMeshProUGUI>();
            buttonText.text = uiData.button;
        }

        /// <summary>
        /// Destroy takes effect at the end of the current frame, and the method returns true in
        /// every case.
        /// </summary>
        internal bool CloseUI()
        {
            Destroy(gameObject);
            return true;
        }
    }
}
