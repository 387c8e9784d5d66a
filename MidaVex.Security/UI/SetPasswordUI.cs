/*
 * Runs the set-password keypad screen. InitializeUI fills a themed prefab from SetPasswordData,
 * builds a twelve-button keypad and wires each button to RequestAction or to the digit handlers.
 * Digits go into password and, once it holds MAX_COUNT characters, into passwordConfirm, each
 * taken from that field's key string in uiData.keypad. CheckInput derives inputStatus from the two
 * lengths and redraws the lines, circles and asterisks. SetImage shows a keypad picture read from
 * a file and then deletes the file, SetTimer arms a MonoTimer that fires the keypad_limit action,
 * and ResetDigitCode clears both entries and swaps in new keypad data.
 */
using MidaVex.Core;
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using MidaVex.Security.Util;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MidaVex.Security.UI
{
    internal class SetPasswordUI : BaseUI
    {
        /// <summary>
        /// Tag passed to GameLog.Error by the handlers below.
        /// </summary>
        private static readonly string TAG = nameof(SetPasswordUI);

        /// <summary>
        /// Resources paths of the screen prefab for each theme; InstantiateUI picks one by
        /// SecurityUIManager.Instance.IsDarkTheme.
        /// </summary>
        internal static readonly string darkPrefabPath = "Dark/Prefabs/SetPasswordUI";
        internal static readonly string lightPrefabPath = "Light/Prefabs/SetPasswordUI";

        /// <summary>
        /// Number of characters per field. Neither password nor passwordConfirm grows past 6, and
        /// CheckInput expects at least 6 children under each Circles and Asterisks transform.
        /// </summary>
        private static readonly int MAX_COUNT = 6;
        /// <summary>
        /// Text-width range that InitializeUI maps onto the Passive box width range below.
        /// </summary>
        private static readonly float minPreferredWidth = 131.14f;
        private static readonly float maxPreferredWidth = 327.43f;
        /// <summary>
        /// Box widths the Passive RectTransform can take: minPassiveWidth for text at or below
        /// minPreferredWidth, maxPassiveWidth for text at or above maxPreferredWidth.
        /// </summary>
        private static readonly float minPassiveWidth = 262f;
        private static readonly float maxPassiveWidth = 420f;
        /// <summary>
        /// Slack allowed above maxPreferredWidth before trimming starts, so text up to 337.43 wide
        /// is kept.
        /// </summary>
        private static readonly float tolerance = 10f;

        /// <summary>
        /// Characters entered for the first field and the confirmation field, taken from the keypad
        /// key strings rather than the button indices. InitializeUI and ResetDigitCode both clear
        /// them.
        /// </summary>
        private string password = "";
        private string passwordConfirm = "";

        /// <summary>
        /// Callback set by InitializeUI. The buttons, the delete handler and the timer all report
        /// through it with an ActionType and an optional payload.
        /// </summary>
        private Action<ActionType, string> RequestAction;
        /// <summary>
        /// Screen data cast from InitializeUI's argument. ResetDigitCode later replaces its keypad
        /// and keypad_limit, and InitializeUI trims the passive text list in place.
        /// </summary>
        private SetPasswordData uiData;
        /// <summary>
        /// Underline, empty-slot circle and asterisk containers for the two fields. They are looked
        /// up at the end of InitializeUI and redrawn by CheckInput.
        /// </summary>
        private Image line;
        private Image line2;
        private Transform circles;
        private Transform circles2;
        private Transform asterisks;
        private Transform asterisks2;
        /// <summary>
        /// The keypad picture target and the sprite SetImage created last, kept so its texture and
        /// sprite can be destroyed when the next one replaces it.
        /// </summary>
        private Image keypadImage;
        private Sprite keypadSprite;
        /// <summary>
        /// CheckInput recomputes this from the two string lengths; it starts as AllGray to match
        /// the empty strings.
        /// </summary>
        private InputStatus inputStatus = InputStatus.AllGray;
        /// <summary>
        /// Created on the first SetTimer call and reused afterwards.
        /// </summary>
        private MonoTimer timer;

        /// <summary>
        /// Loads the theme's prefab from Resources and returns a new instance of it without
        /// initializing anything.
        /// </summary>
        internal static GameObject InstantiateUI()
        {
            string path = (SecurityUIManager.Instance.IsDarkTheme) ? darkPrefabPath : lightPrefabPath;
            GameObject prefab = Resources.Load<GameObject>(path);
            return Instantiate(prefab);
        }

        /// <summary>
        /// Clears both entries, binds uiData and the callback, fills the prefab's texts, builds the
        /// keypad and caches the indicator objects, then shows keypad[0]'s image and starts the
        /// timer. data must be a SetPasswordData, otherwise uiData is null and the first field
        /// access throws. Each call adds another set of listeners and twelve more touch panels.
        /// </summary>
        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            password = "";
            passwordConfirm = "";
            uiData = data as SetPasswordData;
            RequestAction = action;

            // Canvas > MainLayout
            Transform titleBar = transform.Find("Canvas/MainLayout");

            // MainLayout > TitleBar
            TMPro.TextMeshProUGUI title = titleBar.Find("TitleBar/Text").GetComponent<TMPro.TextMeshProUGUI>();
            // titleBar holds Canvas/MainLayout itself, so TitleBar, CancelButton and ConfirmButton
            // are all found relative to MainLayout.
            title.text = CreateRichText(uiData.title_bar.text);

            // MainLayout > TitleBar > CloseButton
            Transform exit = titleBar.Find("TitleBar/CloseButton");
            exit.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Exit and cancel send their action with no payload.
                RequestAction(uiData.exit.action.ToActionType(), null);
            });

            // MainLayout > CancelButton
            Transform cancelButton = titleBar.Find("CancelButton");
            cancelButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.cancel.action.ToActionType(), null);
            });

            // MainLayout > CancelButton > Text
            TMPro.TextMeshProUGUI cancelButtonText = cancelButton.Find("Text").GetComponent<TMPro.TextMeshProUGUI>();
            cancelButtonText.text = CreateRichText(uiData.cancel.text);

            // MainLayout > ConfirmButton
            Transform confirmButton = titleBar.Find("ConfirmButton");
            confirmButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                // GetPassword runs when the button is clicked, so the payload holds whatever is
                // entered at that moment, even if either field is short or empty.
                RequestAction(uiData.confirm.action.ToActionType(), GetPassword());
            });

            // MainLayout > ConfirmButton > Text
            TMPro.TextMeshProUGUI confirmButtonText = confirmButton.Find("Text").GetComponent<TMPro.TextMeshProUGUI>();
            confirmButtonText.text = CreateRichText(uiData.confirm.text);


            // MainLayout > ContentLayout
            string contentLayoutName = $"ContentLayout_{uiData.lang.ToUpper()}";
            // Each language has its own content layout, activated here; lang "en" selects
            // ContentLayout_EN. Every later lookup in this method goes through it, so the prefab
            // needs one layout for each lang value it receives.
            Transform contentLayout = transform.Find($"Canvas/MainLayout/{contentLayoutName}");
            contentLayout.gameObject.SetActive(true);

            // MainLayout > ContentLayout > Input
            TMPro.TextMeshProUGUI input = contentLayout.Find("Input/Text").GetComponent<TMPro.TextMeshProUGUI>();
            input.text = CreateRichText(uiData.input.text);

            // MainLayout > ContentLayout > InputConfirm
            TMPro.TextMeshProUGUI inputConfirm = contentLayout.Find("InputConfirm/Text").GetComponent<TMPro.TextMeshProUGUI>();
            inputConfirm.text = CreateRichText(uiData.input_confirm.text);

            // MainLayout > ContentLayout > Detail
            TMPro.TextMeshProUGUI detail = contentLayout.Find("Detail/Text").GetComponent<TMPro.TextMeshProUGUI>();
            detail.text = CreateRichText(uiData.detail.text);

            // has_passive picks which of two sub-layouts is activated. Only the BenefitLayout
            // branch shows the passive text and resizes its box.
            if (uiData.has_passive)
            {
                // MainLayout > ContentLayout > BenefitLayout
                Transform benefitLayout = contentLayout.Find("BenefitLayout");
                benefitLayout.gameObject.SetActive(true);

                // MainLayout > ContentLayout > BenefitLayout > PassiveDesc
                TMPro.TextMeshProUGUI passiveDesc = benefitLayout.Find("PassiveDesc/Text").GetComponent<TMPro.TextMeshProUGUI>();
                passiveDesc.text = CreateRichText(uiData.passive_desc.text);

                // MainLayout > ContentLayout > BenefitLayout > Passive
                TMPro.TextMeshProUGUI passive = benefitLayout.Find("Passive/Text").GetComponent<TMPro.TextMeshProUGUI>();
                passive.text = CreateRichText(uiData.passive.text);

                // 텍스트의 폭을 측정
                var preferredWidth = passive.preferredWidth;

                // 해당 게임오브젝트의 RectTransform 컴포넌트를 가져옴
                RectTransform rectTransform = benefitLayout.Find("Passive").GetComponent<RectTransform>();

                // 텍스트의 폭이 Width를 넘어갈 경우, 한 글자씩 제거
                while (preferredWidth - maxPreferredWidth > tolerance)
                {
                    // Each pass removes one character from the last StylishText run, drops the run
                    // once it is empty, and re-renders to measure again. Because the list inside
                    // uiData.passive is edited in place, the trimmed text is what stays stored.
                    // Example: a width of 340 exceeds 327.43 by 12.57, more than tolerance, so a
                    // character is removed; a width of 335 exceeds it by only 7.57 and ends the
                    // loop.
                    var text = uiData.passive.text;
                    var lastElement = text.LastOrDefault();
                    lastElement.text = lastElement.text.Remove(lastElement.text.Length - 1, 1);
                    text[text.Count - 1] = lastElement;
                    if (string.IsNullOrEmpty(lastElement.text))
                    {
                        // Take builds a new list without the emptied run, and the line below
                        // writes that list back to uiData.passive.text.
                        text = text.Take(text.Count - 1).ToList();
                    }
                    uiData.passive.text = text;

                    passive.text = CreateRichText(uiData.passive.text);
                    preferredWidth = passive.preferredWidth;
                }

                // 텍스트의 폭을 기준으로 게임오브젝트의 크기를 조절
                // 폭이 min과 max값 사이라면 w의 크기를 그에 맞게 조정,
                // 폭이 max값보다 크다면 w의 크기를 maxPassiveWidth으로 유지
                // 폭이 min값보다 작다면 w의 크기를 minPassiveWidth으로 유지
                float t = Mathf.InverseLerp(minPreferredWidth, maxPreferredWidth, preferredWidth);
                float w = Mathf.Lerp(minPassiveWidth, maxPassiveWidth, t);
                // Only the width changes; the current height is kept.
                rectTransform.sizeDelta = new Vector2(w, rectTransform.sizeDelta.y);
            }
            else
            {
                // MainLayout > ContentLayout > NoBenefitLayout
                Transform noBenefitLayout = contentLayout.Find("NoBenefitLayout");
                noBenefitLayout.gameObject.SetActive(true);

                // MainLayout > ContentLayout > NoBenefitLayout > PassiveDesc
                TMPro.TextMeshProUGUI passiveDesc = noBenefitLayout.Find("PassiveDesc/Text").GetComponent<TMPro.TextMeshProUGUI>();
                passiveDesc.text = CreateRichText(uiData.passive_desc.text);
            }

            // MainLayout > ContentLayout > Keypad > GridLayout
            Transform gridLayout = contentLayout.Find("Keypad/GridLayout");
            // Added at runtime to the keypad grid before the touch panels are created under it.
            gridLayout.gameObject.AddComponent<DynamicGridLayoutGroup>();

            // Prefab 이 DynamicGridLayoutGroup 에 들어가지지 않기 때문에 Resource를 직접 참조함
            string path = SecurityUIManager.Instance.IsDarkTheme ? "Dark/Prefabs/Components/TouchPanel"
                                                                 : "Light/Prefabs/Components/TouchPanel";
            GameObject prefab = Resources.Load<GameObject>(path);

            // TouchPanel 생성
            for (int i = 0; i < 12; i++)
            {
                // Twelve panels fill the grid in order: slots 0-8 are digit buttons, 9 is reset,
                // 10 is the remaining digit and 11 is delete. Passing false keeps each panel's
                // local layout under gridLayout.
                GameObject touchPanel = Instantiate(prefab, gridLayout, false);

                // Reset Button
                if (i == 9)
                {
                    // The reset panel shows its label for the current language, such as
                    // ResetText_EN for lang "en", filled from uiData.reset.text.
                    string resetName = $"ResetText_{uiData.lang.ToUpper()}";
                    Transform resetText = touchPanel.transform.Find(resetName);
                    resetText.gameObject.SetActive(true);

                    TMPro.TextMeshProUGUI text = resetText.GetComponent<TMPro.TextMeshProUGUI>();
                    text.text = CreateRichText(uiData.reset.text);

                    touchPanel.transform.GetComponentInChildren<Button>().onClick.AddListener(OnResetClick);
                }
                // Zero Button
                else if (i == 10)
                {
                    // Slot 10 passes key index 9, so the ten digit buttons cover key positions 0-9
                    // even though grid slot 9 is the reset button.
                    touchPanel.transform.GetComponentInChildren<Button>().onClick.AddListener(() => OnNumberClick(9));
                }
                // Delete Button
                else if (i == 11)
                {
                    // The delete panel reveals its DelImage child instead of a text label.
                    GameObject deleteObj = touchPanel.transform.Find("DelImage").gameObject;
                    deleteObj.SetActive(true);

                    touchPanel.transform.GetComponentInChildren<Button>().onClick.AddListener(OnDeleteClick);
                }
                // Number Button
                else
                {
                    // Copies i for the lambda. A for-loop variable is a single shared variable, so
                    // capturing i directly would make every button see its final value of 12.
                    int selectedNumber = i;
                    touchPanel.transform.GetComponentInChildren<Button>().onClick.AddListener(() => OnNumberClick(selectedNumber));
                }
            }

            // Cached for CheckInput and SetImage. CheckInput is not called here, so the indicators
            // keep their prefab state until the first key press.
            line = contentLayout.Find("Input/Line").GetComponent<Image>();
            line2 = contentLayout.Find("InputConfirm/Line").GetComponent<Image>();
            circles = contentLayout.Find("Input/Circles");
            circles2 = contentLayout.Find("InputConfirm/Circles");
            asterisks = contentLayout.Find("Input/Asterisks");
            asterisks2 = contentLayout.Find("InputConfirm/Asterisks");
            keypadImage = contentLayout.Find("Keypad/KeypadImage").GetComponent<Image>();

            // SetImage throws if keypad[0].path does not exist, and in that case the timer is
            // never armed.
            SetImage(0);
            SetTimer();

        }

        private string GetPassword()
        {
            // Comma-joined payload for the confirm action, for example "123456,123456". An empty
            // field leaves its side empty, as in "123456,".
            return $"{password},{passwordConfirm}";
        }

        /// <summary>
        /// 키패드 아이템 클릭 시
        /// </summary>
        private void OnNumberClick(int keyPadIndex)
        {
            // The pressed index becomes a character through the key string of the field being
            // filled: keypad[0].key for password and keypad[1].key for passwordConfirm. Example:
            // with key "9876543210", index 2 appends '7'.
            switch (inputStatus)
            {
                case InputStatus.AllGray:
                    // password is empty in this status, so no length check is needed, and
                    // CheckInput then moves to InputYellow.
                    password += uiData.keypad[0].key[keyPadIndex];
                    break;
                case InputStatus.InputYellow:
                    if (password.Length < MAX_COUNT)
                    {
                        password += uiData.keypad[0].key[keyPadIndex];
                        // When password reaches six characters, the keypad picture switches to
                        // keypad[1] for the confirmation field.
                        if (password.Length == MAX_COUNT)
                        {
                            SetImage(1);
                        }
                    }
                    else
                    {
                        // CheckInput keeps InputYellow while passwordConfirm is empty, so the
                        // first confirmation character arrives in this branch.
                        passwordConfirm += uiData.keypad[1].key[keyPadIndex];
                    }
                    break;
                case InputStatus.ConfirmYellow:
                    // The confirmation stops growing at six characters; further presses only
                    // redraw.
                    if (passwordConfirm.Length < MAX_COUNT)
                    {
                        passwordConfirm += uiData.keypad[1].key[keyPadIndex];
                    }
                    break;
                default:
                    GameLog.Error(TAG, "OnNumberClick - Failed to handle input status");
                    break;
            }

            // Every press, including ignored ones, recomputes the status and redraws.
            CheckInput();
        }

        /// <summary>
        /// Reset 버튼 클릭 시
        /// </summary>
        private void OnResetClick()
        {
            // Sends the reset action with no payload. The fields are not cleared here;
            // ResetDigitCode does that when it is called.
            RequestAction(uiData.reset.action.ToActionType(), null);
        }

        /// <summary>
        /// Delete 버튼 클릭 시
        /// </summary>
        private void OnDeleteClick()
        {
            // Nothing is deleted while password is empty.
            switch (inputStatus)
            {
                case InputStatus.AllGray:
                    return;

                case InputStatus.InputYellow:
                    // password has at least one character in this status, so removing the last one
                    // is always possible.
                    if (password.Length < MAX_COUNT)
                    {
                        password = password.Substring(0, password.Length - 1);
                    }
                    else
                    {
                        // Once password is full, the keypad already shows keypad[1] and
                        // keypad[0]'s image file has been deleted. So instead of editing password,
                        // this requests the reset action and skips the redraw.
                        RequestAction(uiData.reset.action.ToActionType(), null);
                        return;
                    }
                    break;
                case InputStatus.ConfirmYellow:
                    // passwordConfirm is non-empty in this status. Removing its last character can
                    // bring the status back to InputYellow without changing the keypad picture.
                    passwordConfirm = passwordConfirm.Substring(0, passwordConfirm.Length - 1);
                    break;
                default:
                    GameLog.Error(TAG, "OnDeleteClick- Failed to handle input status");
                    break;
            }

            CheckInput();
        }

        /// <summary>
        /// The status comes from the lengths alone: an empty password gives AllGray, a non-empty
        /// password with an empty confirmation gives InputYellow, and both non-empty gives
        /// ConfirmYellow. Example: password "123456" with passwordConfirm "12" gives ConfirmYellow.
        /// </summary>
        private void CheckInput()
        {
            if (password.Length == 0)
            {
                inputStatus = InputStatus.AllGray;
            }
            else
            {
                if (passwordConfirm.Length == 0)
                {
                    inputStatus = InputStatus.InputYellow;
                }
                else
                {
                    inputStatus = InputStatus.ConfirmYellow;
                }
            }

            switch (inputStatus)
            {
                // The first line switches from the AllGray color to the highlight color once
                // password has a character, and the second line once passwordConfirm has one.
                case InputStatus.AllGray:
                    line.color = new Color(0.9019608f, 0.9019608f, 0.9019608f);
                    line2.color = new Color(0.9019608f, 0.9019608f, 0.9019608f);
                    break;
                case InputStatus.InputYellow:
                    line.color = new Color(0.9803922f, 0.8823529f, 0.0f);
                    line2.color = new Color(0.9019608f, 0.9019608f, 0.9019608f);
                    break;
                case InputStatus.ConfirmYellow:
                    line.color = new Color(0.9803922f, 0.8823529f, 0.0f);
                    line2.color = new Color(0.9803922f, 0.8823529f, 0.0f);
                    break;
                default:
                    GameLog.Error(TAG, "CheckInput- Failed to handle input status");
                    break;
            }

            // Each of the six slots shows an asterisk if that position is filled and a circle
            // otherwise. Example: password "1234" shows asterisks in slots 0-3 and circles in
            // slots 4-5.
            for (int i = 0; i < MAX_COUNT; i++)
            {
                if (i < password.Length)
                {
                    circles.GetChild(i).gameObject.SetActive(false);
                    asterisks.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    circles.GetChild(i).gameObject.SetActive(true);
                    asterisks.GetChild(i).gameObject.SetActive(false);
                }

                if (i < passwordConfirm.Length)
                {
                    circles2.GetChild(i).gameObject.SetActive(false);
                    asterisks2.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    circles2.GetChild(i).gameObject.SetActive(true);
                    asterisks2.GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears both entries and redraws them as empty. It then replaces keypad and keypad_limit
        /// with copies of data's entries, so later edits to uiData do not reach the reset payload.
        /// Finally it shows the new keypad[0] image and arms the timer again. data must be a
        /// ResetDigitCodeData whose keypad[0].path exists, since the earlier image file has already
        /// been deleted.
        /// </summary>
        internal override void ResetDigitCode(BaseData data)
        {
            password = "";
            passwordConfirm = "";
            CheckInput();

            ResetDigitCodeData _data = data as ResetDigitCodeData;
            uiData.keypad = _data.keypad.ConvertAll(k => DigitCodeData.DeepCopy(k));
            uiData.keypad_limit = DigitCodeData.DeepCopy(_data.keypad_limit);

            SetImage(0);
            SetTimer();
        }

        /// <summary>
        /// Texture2D starts at 2x2 and LoadImage resizes it to the image. If decoding fails, the
        /// new texture is destroyed and the previous sprite stays. On success, the old sprite and
        /// its texture are destroyed before the replacement is shown, so only one keypad texture is
        /// held at a time.
        /// </summary>
        private void SetImage(int index)
        {
            var path = uiData.keypad[index].path;

            if (File.Exists(path))
            {
                byte[] bytes = File.ReadAllBytes(path);
                Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);

                if (texture.LoadImage(bytes))
                {
                    if (keypadSprite != null)
                    {
                        Destroy(keypadSprite.texture);
                        Destroy(keypadSprite);
                    }
                    // The sprite covers the whole texture, with its pivot at the bottom-left, 100
                    // pixels per unit, no extrusion and a full-rect mesh.
                    keypadSprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100, 0, SpriteMeshType.FullRect);
                    keypadImage.sprite = keypadSprite;
                }
                else
                {
                    Destroy(texture);
                }

                // StartCoroutine runs DeleteCacheFile up to its yield at once, so the file is
                // already gone when SetImage returns, whether or not decoding succeeded. Each path
                // can therefore be loaded only once.
                StartCoroutine(DeleteCacheFile(path));
            }
            else
            {
                // A missing file ends InitializeUI or ResetDigitCode with this exception before
                // SetTimer runs.
                throw new NullReferenceException("ImageFile is Missing");
            }
        }

        /// <summary>
        /// Deletes the file if it still exists, then yields once.
        /// </summary>
        private System.Collections.IEnumerator DeleteCacheFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);

            yield return null;
        }

        /// <summary>
        /// The duration passed is keypad_limit.time times 60; for example, time 3 passes 180, with
        /// TimerAction as the callback.
        /// </summary>
        private void SetTimer()
        {
            if (timer == null)
                timer = gameObject.AddComponent<MonoTimer>();

            timer.SetTimer(uiData.keypad_limit.time * 60, TimerAction);
        }

        private void TimerAction()
        {
            // Reports the keypad_limit action with no payload.
            RequestAction(uiData.keypad_limit.action.ToActionType(), null);
        }

        /// <summary>
        /// Input stages that CheckInput recomputes from the two field lengths.
        /// </summary>
        private enum InputStatus
        {
            AllGray,
            InputYellow,
            ConfirmYellow,
        }

    }
}
