/*
 * Builds the two-line guide screen. InstantiateUI loads the dark or light prefab from Resources
 * according to the manager's theme, and InitializeUI fills the title bar, the cancel and confirm
 * buttons and the language-specific content from Guide2LineData. Each button sends the action name
 * from its data entry back through the delegate with null content, so the manager's request
 * decides the next screen.
 */
namespace MidaVex.Security.UI {
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using MidaVex.Core;
    using MidaVex.Security.Data;
    using MidaVex.Security.Data.Type;
    using MidaVex.Security.Util;
    using static MidaVex.Core.GameLog;
    

    internal class Guide2LineUI : BaseUI
    {
        internal static readonly string darkPrefabPath = @"Dark/Prefabs/GuideUI";
        internal static readonly string lightPrefabPath = @"Light/Prefabs/GuideUI";

        internal static GameObject InstantiateUI()
        {
            // Reading IsDarkTheme may block on the first theme request.
            var prefabPath = SecurityUIManager.Instance.IsDarkTheme ? darkPrefabPath : lightPrefabPath;
            GameObject contentPrefab = Resources.Load<GameObject>(prefabPath);
            return Instantiate(contentPrefab);
        }

        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            // The as-cast yields null for any other data type; ShowGuide2LineUI passes
            // Guide2LineData.
            var uiData = data as Guide2LineData;
            var RequestAction = action;

            #region set title bar
            var mainLayout = transform.Find("Canvas/MainLayout");
            var textTitleBar = mainLayout.Find("TitleBar/Text").GetComponent<TextMeshProUGUI>();
            textTitleBar.text = CreateRichText(uiData.title_bar.text);
            var buttonClose = mainLayout.Find("TitleBar/CloseButton");
            // Close, cancel and confirm all go through the same delegate; the action sent comes
            // from the data, not from which button was tapped.
            buttonClose.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.exit.action.ToActionType(), null);
            });
            #endregion

            #region set cancel button
            var buttonCancel = mainLayout.Find("CancelButton");
            buttonCancel.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.cancel.action.ToActionType(), null);
            });
            var textCancelButton = buttonCancel.Find("Text").GetComponent<TextMeshProUGUI>();
            textCancelButton.text = CreateRichText(uiData.cancel.text);
            #endregion

            #region set confirm button
            var buttonConfirm = mainLayout.Find("ConfirmButton");
            buttonConfirm.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.confirm.action.ToActionType(), null);
            });
            var textConfirmButton = buttonConfirm.Find("Text").GetComponent<TextMeshProUGUI>();
            textConfirmButton.text = CreateRichText(uiData.confirm.text);
            #endregion

            #region set context area
            // lang is uppercased to pick the child layout; for example, "en" finds
            // "ContentLayout_EN", which is then activated along with its 2LineLayout before the
            // texts are set.
            var contentLayoutName = "ContentLayout_" + uiData.lang.ToUpper();
            var contentLayout = transform.Find($"Canvas/MainLayout/{contentLayoutName}");
            contentLayout.gameObject.SetActive(true);

            // Despite its name, titleButton is the 2LineLayout container that holds the title and
            // content texts.
            var titleButton = contentLayout.Find("2LineLayout");
            titleButton.gameObject.SetActive(true);
            var textTitle = titleButton.Find("Title/Text").GetComponent<TextMeshProUGUI>();
            textTitle.text = CreateRichText(uiData.title.text);
            var textContent = titleButton.Find("Content/Text").GetComponent<TextMeshProUGUI>();
            textContent.text = CreateRichText(uiData.content.text);
            #endregion
        }
    }
}
