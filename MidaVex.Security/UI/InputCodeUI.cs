/*
 * Builds the verification-code dialog from an InputCodeData on the shared InputUI prefab,
 * activating its CodeLayout. InitializeUI sets the texts and wires close and cancel to report
 * their actions with a null string. Confirm sends the typed code, with the phone number or email
 * address appended for the SMS and email actions. The field admits only digits through
 * ValidatePositiveInteger. Each change runs CheckCode, which restyles the underline and shows the
 * delete button only while text is present; the delete button clears the field through CleanCode.
 */
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MidaVex.Security.UI
{
    internal class InputCodeUI : BaseUI
    {
        internal static readonly string darkPrefabPath = "Dark/Prefabs/InputUI";
        internal static readonly string lightPrefabPath = "Light/Prefabs/InputUI";

        /// <summary>
        /// Stored as Transforms by InitializeUI; the helper methods fetch their components on every
        /// call, so InitializeUI has to run first.
        /// </summary>
        private Transform codeLayoutInputField;
        private Transform line;
        private Transform del;

        internal static GameObject InstantiateUI()
        {
            var path = SecurityUIManager.Instance.IsDarkTheme ? darkPrefabPath : lightPrefabPath;
            var ui = Resources.Load<GameObject>(path);

            return Instantiate(ui);
        }

        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            var uiData = data as InputCodeData;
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
            // The payload depends on the confirm action: for SetCodeSms a code of 4821 becomes
            // "4821," followed by the phone number, SetCodeEmail puts the email address after the
            // comma, and any other action sends the bare code.
            confirmButton.onClick.AddListener(() => {
                var code = string.Empty;
                if (uiData.confirm.action.ToActionType() == ActionType.SetCodeSms)
                {
                    code = string.Format("{0},{1}", GetCode(), uiData.phone_number);
                }
                else if (uiData.confirm.action.ToActionType() == ActionType.SetCodeEmail)
                {
                    code = string.Format("{0},{1}", GetCode(), uiData.email_address);
                }
                else
                {
                    code = GetCode();
                }
                RequestAction(uiData.confirm.action.ToActionType(), code);
            });
            var confirmText = confirmButtonTransform.Find("Text").GetComponent<TextMeshProUGUI>();
            confirmText.text = CreateRichText(uiData.confirm.text);

            var codeLayoutTransform = this.transform.Find("Canvas/MainLayout/ContentLayout/CodeLayout");
            codeLayoutTransform.gameObject.SetActive(true);

            var titleText1 = codeLayoutTransform.Find("Title/Text").GetComponent<TextMeshProUGUI>();
            titleText1.text = CreateRichText(uiData.title.text);
            var contentText = codeLayoutTransform.Find("Content/Text").GetComponent<TextMeshProUGUI>();
            contentText.text = CreateRichText(uiData.content.text);

            codeLayoutInputField = codeLayoutTransform.Find("Input/CodeInputField");
            var inputFieldText = codeLayoutInputField.Find("Text Area/Placeholder").GetComponent<TextMeshProUGUI>();
            inputFieldText.text = CreateRichText(uiData.input.text);

            var codeInputField = codeLayoutInputField.GetComponent<TMP_InputField>();
            // The handler runs for each typed character before insertion; returning '\0' from it
            // drops that character.
            codeInputField.onValidateInput += ValidatePositiveInteger;
            codeInputField.onValueChanged.AddListener((string code) => {
                CheckCode();
            });

            var delButtonTransform = codeLayoutTransform.Find("Input/CodeInputField/DelButton");
            var delButton = delButtonTransform.GetComponent<Button>();
            delButton.onClick.AddListener(() => {
                CleanCode();
            });

            // CheckCode reads line and del, so both must be assigned before its first call.
            line = this.transform.Find("Canvas/MainLayout/ContentLayout/CodeLayout/Input/CodeInputField/Line");
            del = this.transform.Find("Canvas/MainLayout/ContentLayout/CodeLayout/Input/CodeInputField/DelButton");
        }

        /// <summary>
        /// Keeps a character only if the resulting text still parses as a non-negative Int32: with
        /// text "12" and '5' at index 2 the candidate "125" parses, so '5' is returned; 'a' fails
        /// the digit test and yields '\0'.
        /// </summary>
        private char ValidatePositiveInteger(string text, int charIndex, char addedChar)
        {
            if(!(Char.IsDigit(addedChar) || addedChar == '\b')) return '\0';

            var newField = text.Insert(charIndex, addedChar.ToString());
            if (addedChar == '\b')
            {
                // When '\b' is inserted at the end, removing the last character takes it off
                // again, so the unchanged text is what gets parsed.
                newField = newField.Remove(newField.Length - 1);
            }

            int num;
            // Only digits reach this parse, so it fails mainly on overflow: one more digit after
            // "2147483647" exceeds Int32.MaxValue and is refused.
            if (Int32.TryParse(newField, out num))
            {
                if (num >= 0)
                {
                    return addedChar;
                }
            }

            return '\0';
        }

        private string GetCode()
        {
            var inputField = codeLayoutInputField.GetComponent<TMP_InputField>();
            return inputField.text;
        }

        /// <summary>
        /// Non-empty input gives the underline RGB (250, 225, 0) and shows the delete button; empty
        /// input sets it to grey (230, 230, 230) and hides the button. Each value is divided by 255
        /// because Color takes components from 0 to 1.
        /// </summary>
        private void CheckCode()
        {
            var lineImage = line.GetComponent<Image>();
            var delButton = del.GetComponent<Button>();

            var code = GetCode();
            if(code.Length > 0)
            {
                lineImage.color = new Color((250.0f / 255.0f), (225.0f / 255.0f), 0);
                delButton.gameObject.SetActive(true);
            }
            else
            {
                lineImage.color = new Color((230.0f / 255.0f), (230.0f / 255.0f), (230.0f / 255.0f));
                delButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Empties the field, then calls CheckCode so the delete button hides and the underline
        /// turns grey.
        /// </summary>
        private void CleanCode()
        {
            var inputField = codeLayoutInputField.GetComponent<TMP_InputField>();
            inputField.text = "";

            CheckCode();
        }
    }
}
