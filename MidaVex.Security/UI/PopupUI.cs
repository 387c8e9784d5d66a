/*
 * Shows a one-button message popup, either as a full-screen popup or placed inside another popup's
 * Canvas. InitializeUI turns on the PopupLayout root, fills the message and button label from
 * PopupData, and reports the confirm action through the callback with null.
 */
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MidaVex.Security.UI
{
    internal class PopupUI : BaseUI
    {
        internal static readonly string darkPopupPrefabPath = "Dark/Prefabs/PopupUI";
        internal static readonly string lightPopupPrefabPath = "Light/Prefabs/PopupUI";

        internal static readonly string darkInnerPopupPrefabPath = "Dark/Prefabs/InnerPopupUI";
        internal static readonly string lightInnerPopupPrefabPath = "Light/Prefabs/InnerPopupUI";

        internal static GameObject InstantiateUI()
        {
            string prefabPath = SecurityUIManager.Instance.IsDarkTheme ? darkPopupPrefabPath : lightPopupPrefabPath;
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            return Instantiate(prefab);
        }

        /// <summary>
        /// The inner popup is created under the parent's Canvas child without keeping its world
        /// position.
        /// </summary>
        internal static GameObject InstantiateUI(GameObject parent)
        {
            string prefabPath = SecurityUIManager.Instance.IsDarkTheme ? darkInnerPopupPrefabPath : lightInnerPopupPrefabPath;
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            return Instantiate(prefab, parent.transform.Find("Canvas"), false);
        }

        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            PopupData uiData = data as PopupData;
            Action<ActionType, string> RequestAction = action;
            string rootName = $"PopupLayout";
            // The full prefab keeps its layout under a Canvas child and the inner prefab does not,
            // so the path is prefixed only when that child exists.
            if (transform.Find("Canvas") != null)
            {
                rootName = $"Canvas/{rootName}";
            }

            Transform root = transform.Find(rootName);
            root.gameObject.SetActive(true);

            Transform contentLayout = root.Find("ContentLayout");

            TextMeshProUGUI detailText = contentLayout.Find("Content/Text").GetComponent<TextMeshProUGUI>();
            detailText.text = CreateRichText(uiData.content.text);

            Transform confirmButton = root.Find("Button");
            confirmButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.confirm.action.ToActionType(), null);
            });

            TextMeshProUGUI confirmText = confirmButton.Find("Text").GetComponent<TextMeshProUGUI>();
            confirmText.text = CreateRichText(uiData.confirm.text);
        }
    }
}
