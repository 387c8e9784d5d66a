/*
 * Builds the guide dialog from a GuideCenterData. A theme-matched prefab is loaded and cloned, and
 * then InitializeUI fills the title, the button labels and the two content texts through
 * CreateRichText. It also wires the close, cancel and confirm buttons. Each button reports its
 * configured action through the callback with a null string, because this dialog collects no
 * input. The content block is chosen by language, so the prefab needs a layout for each language
 * the data can name.
 */
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MidaVex.Security.UI
{
    internal class GuideCenterUI : BaseUI
    {
        internal static readonly string darkPrefabPath = "Dark/Prefabs/GuideUI";
        internal static readonly string lightPrefabPath = "Light/Prefabs/GuideUI";
        /// <summary>
        /// Picks the dark or light prefab from the manager's current theme and returns a clone of
        /// it; the clone keeps the prefab's default text and unwired buttons until InitializeUI
        /// runs.
        /// </summary>
        internal static GameObject InstantiateUI()
        {
            var path = SecurityUIManager.Instance.IsDarkTheme ? darkPrefabPath : lightPrefabPath;
            var ui = Resources.Load<GameObject>(path);

            return Instantiate(ui);
        }

        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            // data must be a GuideCenterData; with any other type the as-cast yields null and the
            // first field read throws.
            var uiData = data as GuideCenterData;
            var RequestAction = action;

            var mainTransform = transform.Find("Canvas/MainLayout");

            var titleTransform = mainTransform.Find("TitleBar/Text");
            var titleText = titleTransform.GetComponent<TextMeshProUGUI>();
            titleText.text = CreateRichText(uiData.title_bar.text);

            var exitButtonTransform = mainTransform.Find("TitleBar/CloseButton");
            var exitButton = exitButtonTransform.GetComponent<Button>();
            // The lambdas capture uiData and RequestAction, so the action is read and sent when
            // the button is clicked, not during setup.
            exitButton.onClick.AddListener(() => {
                RequestAction(uiData.exit.action.ToActionType(), null);
            });

            var cancelButtonTransform = mainTransform.Find("CancelButton");
            var cancelButton = cancelButtonTransform.GetComponent<Button>();
            cancelButton.onClick.AddListener(() => {
                RequestAction(uiData.cancel.action.ToActionType(), null);
            });
            var cancelText = cancelButtonTransform.Find("Text").GetComponent<TextMeshProUGUI>();
            cancelText.text = CreateRichText(uiData.cancel.text);

            var confirmButtonTransform = mainTransform.Find("ConfirmButton");
            var confirmButton = confirmButtonTransform.GetComponent<Button>();
            confirmButton.onClick.AddListener(() => {
                RequestAction(uiData.confirm.action.ToActionType(), null);
            });
            var confirmText = confirmButtonTransform.Find("Text").GetComponent<TextMeshProUGUI>();
            confirmText.text = CreateRichText(uiData.confirm.text);

            // For lang "en" this finds Canvas/MainLayout/ContentLayout_EN and activates it; other
            // language layouts keep the state the prefab gave them.
            var contentLayoutName = "ContentLayout_" + uiData.lang.ToUpper();
            var contentLayoutTransform = this.transform.Find(string.Format("Canvas/MainLayout/{0}", contentLayoutName));
            contentLayoutTransform.gameObject.SetActive(true);

            var centerLayoutTransform = contentLayoutTransform.Find("CenterLayout");
            centerLayoutTransform.gameObject.SetActive(true);
            var contentText = centerLayoutTransform.Find("Content/Text").GetComponent<TextMeshProUGUI>();
            contentText.text = CreateRichText(uiData.content.text);

            var subContentText = centerLayoutTransform.Find("SubContent/Text").GetComponent<TextMeshProUGUI>();
            subContentText.text = CreateRichText(uiData.sub_content.text);
        }
    }
}
