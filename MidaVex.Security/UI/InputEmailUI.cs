/*
 * Builds the email-entry dialog from an InputEmailData on the same InputUI prefab as the code
 * dialog, activating ContactLayout and its Email Input block instead. InitializeUI sets the texts
 * and wires close and cancel to report their actions with a null string. Confirm sends the field's
 * text exactly as it stands. Each text change runs CheckEmail, which restyles the underline and
 * shows the delete button only while the field is non-empty. The delete button empties the field
 * and runs CheckEmail again.
 */
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MidaVex.Security.UI
{
    internal class InputEmailUI : BaseUI
    {
        internal static readonly string darkPrefabPath = "Dark/Prefabs/InputUI";
        internal static readonly string lightPrefabPath = "Light/Prefabs/InputUI";

        /// <summary>
        /// Unlike the code dialog, the components themselves are cached here, so CheckEmail and the
        /// confirm handler use them without further lookups; InitializeUI fills all three.
        /// </summary>
        private TMP_InputField inputField;
        private Button del;
        private Image line;
        internal static GameObject InstantiateUI()
        {
            var path = SecurityUIManager.Instance.IsDarkTheme ? darkPrefabPath : lightPrefabPath;
            var ui = Resources.Load<GameObject>(path);

            return Instantiate(ui);
        }

        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            // data must be an InputEmailData; any other type makes uiData null and the first field
            // access throws.
            var uiData = data as InputEmailData;
            var RequestAction = action;
            var mainTransform = transform.Find("Canvas/MainLayout");

            var titleTransform = mainTransform.Find("TitleBar/Text");
            var titleText = titleTransform.GetComponent<TextMeshProUGUI>();
            titleText.text = CreateRichText(uiData.title_bar.text);

            var exitButtonTransform = mainTransform.Find("TitleBar/CloseButton");
            var exitButton = exitButtonTransform.GetComponent<Button>();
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
                // inputField is read at click time, so the text sent is whatever the field holds
                // then, which may be empty.
                RequestAction(uiData.confirm.action.ToActionType(), inputField.text);
            });
            var confirmText = confirmButtonTransform.Find("Text").GetComponent<TextMeshProUGUI>();
            confirmText.text = CreateRichText(uiData.confirm.text);

            var emailLayoutTransform = mainTransform.Find("ContentLayout/ContactLayout");
            emailLayoutTransform.gameObject.SetActive(true);

            var titleText1 = emailLayoutTransform.Find("Title/Text").GetComponent<TextMeshProUGUI>();
            titleText1.text = CreateRichText(uiData.title.text);
            var contentText = emailLayoutTransform.Find("Content/Text").GetComponent<TextMeshProUGUI>();
            contentText.text = CreateRichText(uiData.content.text);

            var emailInputLayoutTransform = emailLayoutTransform.Find("Email Input");
            emailInputLayoutTransform.gameObject.SetActive(true);

            var emailInputTransform = emailInputLayoutTransform.Find("InputField");
            var emailInputField = emailInputTransform.Find("Text Area/Placeholder").GetComponent<TextMeshProUGUI>();
            emailInputField.text = CreateRichText(uiData.input.text);

            inputField = emailInputTransform.GetComponent<TMP_InputField>();
            inputField.onValueChanged.AddListener((string text) => {
                CheckEmail();
            });

            del = emailInputTransform.Find("DelButton").GetComponent<Button>();
            del.onClick.AddListener(() => {
                // CheckEmail runs after clearing so the delete button hides and the underline
                // returns to grey.
                inputField.text = string.Empty;
                CheckEmail();
            });

            // CheckEmail uses line and del, so both must be assigned before the field's first
            // change.
            line = emailInputTransform.Find("Line").GetComponent<Image>();
        }

        private void CheckEmail()
        {
            var code = inputField.text;
            // Same rule as the code dialog: any text gives RGB (250, 225, 0) and a visible delete
            // button, and empty text gives grey (230, 230, 230) and hides the button.
            if (code.Length > 0)
            {
                line.color = new Color((250.0f / 255.0f), (225.0f / 255.0f), 0);
                del.gameObject.SetActive(true);
            }
            else
            {
                line.color = new Color((230.0f / 255.0f), (230.0f / 255.0f), (230.0f / 255.0f));
                del.gameObject.SetActive(false);
            }
        }
    }
}
