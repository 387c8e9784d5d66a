/*
 * Shows a phone-number entry screen and reports the typed number through the callback when confirm
 * is pressed. InitializeUI fills the labels from InputPhoneData and wires the close, cancel,
 * confirm and clear buttons. ValidatePositiveInteger screens each typed character, and CheckTel
 * redraws the underline and clear button whenever the text changes. Only confirm passes the
 * field's text; the other buttons pass null.
 */
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MidaVex.Security.UI
{
    internal class InputPhoneUI : BaseUI
    {
        internal static readonly string darkPrefabPath = "Dark/Prefabs/InputUI";
        internal static readonly string lightPrefabPath = "Light/Prefabs/InputUI";

        private TMP_InputField inputField;
        private Button del;
        private Image line;

        internal static GameObject InstantiateUI()
        {
            string prefabPath = SecurityUIManager.Instance.IsDarkTheme ? darkPrefabPath : lightPrefabPath;
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            return Instantiate(prefab);
        }

        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            InputPhoneData uiData = data as InputPhoneData;
            // The data and callback are local here, so the lambdas below capture them and no field
            // keeps them.
            Action<ActionType, string> RequestAction = action;
            Transform mainLayout = transform.Find("Canvas/MainLayout");
            TextMeshProUGUI titleBarText = mainLayout.Find("TitleBar/Text").GetComponent<TextMeshProUGUI>();
            titleBarText.text = CreateRichText(uiData.title_bar.text);

            Transform exitButton = mainLayout.Find("TitleBar/CloseButton");
            exitButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.exit.action.ToActionType(), null);
            });

            Transform cancelButton = mainLayout.Find("CancelButton");
            cancelButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.cancel.action.ToActionType(), null);
            });
            TextMeshProUGUI cancelText = cancelButton.Find("Text").GetComponent<TextMeshProUGUI>();
            cancelText.text = CreateRichText(uiData.cancel.text);

            Transform confirmButton = mainLayout.Find("ConfirmButton");
            confirmButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.confirm.action.ToActionType(), inputField.text);
            });
            TextMeshProUGUI confirmText = confirmButton.Find("Text").GetComponent<TextMeshProUGUI>();
            confirmText.text = CreateRichText(uiData.confirm.text);

            // Content
            Transform contentLayout = mainLayout.Find("ContentLayout/ContactLayout");
            contentLayout.gameObject.SetActive(true);

            TextMeshProUGUI titleText = contentLayout.Find("Title/Text").GetComponent<TextMeshProUGUI>();
            titleText.text = CreateRichText(uiData.title.text);

            TextMeshProUGUI detailText = contentLayout.Find("Content/Text").GetComponent<TextMeshProUGUI>();
            detailText.text = CreateRichText(uiData.content.text);

            Transform inputRoot = contentLayout.Find("Tel Input");
            inputRoot.gameObject.SetActive(true);

            Transform input = inputRoot.Find("InputField");
            TextMeshProUGUI placeholder = input.Find("Text Area/Placeholder").GetComponent<TextMeshProUGUI>();
            placeholder.text = CreateRichText(uiData.input.text);

            inputField = input.GetComponent<TMP_InputField>();
            // The validator runs for each typed character before it enters the field.
            inputField.onValidateInput = ValidatePositiveInteger;
            inputField.onValueChanged.AddListener((string _) => CheckTel());

            del = input.Find("DelButton").GetComponent<Button>();
            // Clearing the field is followed by an explicit redraw of the underline and clear
            // button.
            del.onClick.AddListener(() =>
            {
                inputField.text = string.Empty;
                CheckTel();
            });

            line = input.Find("Line").GetComponent<Image>();
        }

        /// <summary>
        /// Returning '\0' rejects the character and returning addedChar accepts it. Only digits and
        /// backspace pass the first check. The candidate text must also parse as a long, so input
        /// stops once it no longer fits in a long. For example, "010" plus '1' gives "0101", which
        /// parses to 101 and is accepted; the field keeps the leading zero because the parsed value
        /// is used only for this check.
        /// </summary>
        private char ValidatePositiveInteger(string text, int charIndex, char addedChar)
        {
            if (!char.IsDigit(addedChar) && addedChar != '\b') // '\b' 체크는 글자를 지울 경우 long.Parse(text) 예외처리를 방지하기 위한 부분
            {
                return '\0';
            }

            string newText = text.Insert(charIndex, addedChar.ToString());
            // The inserted backspace is stripped from the end, so the parse below sees only the
            // remaining characters.
            if (addedChar.Equals('\b')) // '\b' 체크는 글자를 지울 경우 long.Parse(text) 예외처리를 방지하기 위한 부분
                newText = newText.Remove(newText.Length - 1);

            if (long.TryParse(newText, out long value))
            {
                if (value >= 0)
                {
                    return addedChar;
                }
            }
            
            return '\0';
        }

        /// <summary>
        /// While the text is non-empty the underline is highlighted and the clear button is shown.
        /// Empty text restores the grey underline and hides the button.
        /// </summary>
        private void CheckTel()
        {
            string tel = inputField.text;
            if (tel.Length > 0)
            {
                line.color = new Color(0.9803922f, 0.8823529f, 0, 1);
                del.gameObject.SetActive(true);
            }
            else
            {
                line.color = new Color(0.9019608f, 0.9019608f, 0.9019608f, 1);
                del.gameObject.SetActive(false);
            }
        }
    }
}
