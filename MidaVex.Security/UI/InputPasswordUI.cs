/*
 * Shows a password entry screen with a twelve-cell keypad and reports the user's choices through a
 * callback. InitializeUI fills every label from InputPasswordData, wires the buttons, builds the
 * keypad, loads the keypad image from a file and starts the time limit. Key presses append
 * characters to the private password string, and CheckInput redraws the six input slots after each
 * change. ResetDigitCode clears the entry and swaps in a new keypad image and time limit without
 * rebuilding the screen. Confirm passes the typed password to the callback; every other button
 * passes null.
 */
using MidaVex.Security.Data;
using MidaVex.Security.Data.Type;
using MidaVex.Security.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MidaVex.Security.UI
{
    internal class InputPasswordUI : BaseUI
    {
        internal static readonly string darkPrefabPath = "Dark/Prefabs/InputPasswordUI";
        internal static readonly string lightPrefabPath = "Light/Prefabs/InputPasswordUI";
        /// <summary>
        /// Caps the password length, and it is also the number of children CheckInput reads from
        /// both Circles and Asterisks, so each must have at least this many.
        /// </summary>
        private static readonly int MAX_COUNT = 6;

        /// <summary>
        /// Range of the passive text's measured width that is mapped onto the passive box width
        /// below.
        /// </summary>
        private static readonly float minPreferredWidth = 131.14f;
        private static readonly float maxPreferredWidth = 327.43f;

        /// <summary>
        /// Box widths produced for the ends of the preferred-width range.
        /// </summary>
        private static readonly float minPassiveWidth = 262f;
        private static readonly float maxPassiveWidth = 420f;

        /// <summary>
        /// Trimming goes on only while the text is wider than maxPreferredWidth by more than this,
        /// so the kept text can still be up to 10 units wider.
        /// </summary>
        private static readonly float tolerance = 10f; // 두 값 중 큰 값과 작은 값의 차이값

        /// <summary>
        /// Set once by InitializeUI. It receives the action of the pressed button, plus the
        /// password for confirm and null for every other action.
        /// </summary>
        private Action<ActionType, string> RequestAction;
        private InputPasswordData uiData;

        private Image line;
        private Transform circles;
        private Transform asterisks;
        private Image keypadImage;
        private Sprite keypadSprite;
        
        private MonoTimer timer;
        /// <summary>
        /// Holds the characters mapped from the keypad's key string, not the positions of the
        /// pressed cells.
        /// </summary>
        private string password = "";

        internal static GameObject InstantiateUI()
        {
            string prefabPath = SecurityUIManager.Instance.IsDarkTheme ? darkPrefabPath : lightPrefabPath;
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            return Instantiate(prefab);
        }

        /// <summary>
        /// Must run before any button, keypad or timer callback can fire, because those callbacks
        /// read uiData, RequestAction and the image fields assigned here.
        /// </summary>
        internal override void InitializeUI(BaseData data, Action<ActionType, string> action)
        {
            password = "";
            uiData = data as InputPasswordData;
            RequestAction = action;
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
                RequestAction(uiData.confirm.action.ToActionType(), password);
            });
            TextMeshProUGUI confirmText = confirmButton.Find("Text").GetComponent<TextMeshProUGUI>();
            confirmText.text = CreateRichText(uiData.confirm.text);

            // The active content layout is picked by upper-cased language code. For example, lang
            // "en" selects "ContentLayout_EN".
            string rootName = $"ContentLayout_{uiData.lang.ToUpper()}";
            Transform contentLayout = transform.Find($"Canvas/MainLayout/{rootName}");
            contentLayout.gameObject.SetActive(true);

            // Content
            TextMeshProUGUI titleText = contentLayout.Find("Input/Text").GetComponent<TextMeshProUGUI>();
            titleText.text = CreateRichText(uiData.input.text);

            TextMeshProUGUI detailText = contentLayout.Find("Detail/Text").GetComponent<TextMeshProUGUI>();
            detailText.text = CreateRichText(uiData.detail.text);
            if (uiData.has_passive)
            {
                // BenefitLayout
                Transform benefitLayout = contentLayout.Find("BenefitLayout");
                benefitLayout.gameObject.SetActive(true);
                TextMeshProUGUI passiveDescText = benefitLayout.Find("PassiveDesc/Text").GetComponent<TextMeshProUGUI>();
                passiveDescText.text = CreateRichText(uiData.passive_desc.text);

                TextMeshProUGUI passiveText = benefitLayout.Find("Passive/Text").GetComponent<TextMeshProUGUI>();
                passiveText.text = CreateRichText(uiData.passive.text);

                // passiveText의 preferredWidth가 maxPreferredWidth보다 큰 상황에서는 끝에서부터 글자를 지워서 폭을 줄임
                float preferredWidth = passiveText.preferredWidth;
                RectTransform passiveRect = benefitLayout.Find("Passive").GetComponent<RectTransform>();
                // preferredWidth가 maxPreferredWidth보다 큰 상황
                while (preferredWidth - maxPreferredWidth > tolerance)
                {
                    List<StylishText> updateText = uiData.passive.text;
                    StylishText lastText = updateText.LastOrDefault();
                    lastText.text = lastText.text.Remove(lastText.text.Length - 1, 1); // 끝에서 하나 지우기
                    updateText[updateText.Count - 1] = lastText; // 업데이트 시킨 정보 다시 저장
                    
                    if (string.IsNullOrEmpty(lastText.text))
                    {
                        updateText = updateText.Take(updateText.Count - 1).ToList(); // 마지막 항목 삭제해서 저장
                    }
                    uiData.passive.text = updateText; // 업데이트된 텍스트 다시 대입
                    passiveText.text = CreateRichText(uiData.passive.text);
                    preferredWidth = passiveText.preferredWidth;
                }

                // Maps the final width linearly and clamps it to the range. For example, 229.285
                // (midway between 131.14 and 327.43) gives 0.5, so the width is 341. Anything at
                // or above 327.43 gives 420, and anything at or below 131.14 gives 262.
                float InverseLerpValue = Mathf.InverseLerp(minPreferredWidth, maxPreferredWidth, preferredWidth);
                float width = Mathf.Lerp(minPassiveWidth, maxPassiveWidth, InverseLerpValue);
                passiveRect.sizeDelta = new Vector2(width, passiveRect.sizeDelta.y);
            }
            else
            {
                Transform nobenefitLayout = contentLayout.Find("NoBenefitLayout");
                nobenefitLayout.gameObject.SetActive(true);
                TextMeshProUGUI passiveDescText = nobenefitLayout.Find("PassiveDesc/Text").GetComponent<TextMeshProUGUI>();
                passiveDescText.text = CreateRichText(uiData.passive_desc.text);
            }

            
            Transform resetPasswordButton = contentLayout.Find("ResetPasswordButton");
            TextMeshProUGUI resetPasswrodText = resetPasswordButton.Find("Text").GetComponent<TextMeshProUGUI>();
            resetPasswrodText.text = CreateRichText(uiData.password_reset.text);
            resetPasswordButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.password_reset.action.ToActionType(), null);
            });

            Transform removePasswordButton = contentLayout.Find("RemovePasswordButton");
            TextMeshProUGUI removePasswrodText = removePasswordButton.Find("Text").GetComponent<TextMeshProUGUI>();
            removePasswrodText.text = CreateRichText(uiData.password_remove.text);
            removePasswordButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                RequestAction(uiData.password_remove.action.ToActionType(), null);
            });

            // Keypad
            Transform gridLayout = contentLayout.Find("Keypad/GridLayout");
            gridLayout.gameObject.AddComponent<DynamicGridLayoutGroup>();
            string prefabPath = SecurityUIManager.Instance.IsDarkTheme ? "Dark/Prefabs/Components/TouchPanel" : "Light/Prefabs/Components/TouchPanel";
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            // Cells 0 to 8 enter key positions 0 to 8. Cell 9 is the reset button, cell 10 enters
            // key position 9, and cell 11 deletes.
            for (int i = 0; i < 12; i++)
            {
                GameObject prefabObj = Instantiate(prefab, gridLayout, false);
                
                if (i == 9)
                {
                    string rootPath = $"ResetText_{uiData.lang.ToUpper()}";
                    Transform root = prefabObj.transform.Find(rootPath);
                    root.gameObject.SetActive(true);

                    TextMeshProUGUI text = root.GetComponent<TextMeshProUGUI>();
                    text.text = CreateRichText(uiData.reset.text);
                    prefabObj.transform.GetComponentInChildren<Button>().onClick.AddListener(OnResetClick);
                }
                else if (i == 10)
                {
                    prefabObj.transform.GetComponentInChildren<Button>().onClick.AddListener(() => OnNumberClick(9));
                }
                else if (i == 11)
                {
                    GameObject obj = prefabObj.transform.Find("DelImage").gameObject;
                    obj.SetActive(true);
                    prefabObj.transform.GetComponentInChildren<Button>().onClick.AddListener(OnDeleteClick);
                }
                else
                {
                    // The loop variable is copied so that each lambda keeps its own index instead
                    // of the shared variable's final value.
                    int selectedNumber = i;
                    prefabObj.transform.GetComponentInChildren<Button>().onClick.AddListener(() => OnNumberClick(selectedNumber));
                }
            }

            line = contentLayout.Find("Input/Line").GetComponent<Image>();
            circles = contentLayout.Find("Input/Circles");
            asterisks = contentLayout.Find("Input/Asterisks");
            keypadImage = contentLayout.Find("Keypad/KeypadImage").GetComponent<Image>();
            SetImage();

            SetTimer();
        }

        /// <summary>
        /// Looks up the key position in the first keypad's key string and appends that character.
        /// Once six characters are entered, further presses are ignored, but the slots are still
        /// redrawn.
        /// </summary>
        private void OnNumberClick(int keyPadIndex)
        {
            if (password.Length < MAX_COUNT)
            {
                password += uiData.keypad[0].key[keyPadIndex];
            }

            CheckInput();
        }
        private void OnResetClick()
        {
            RequestAction(uiData.reset.action.ToActionType(), null);
        }

        private void OnDeleteClick()
        {
            if (password.Length > 0)
            {
                password = password.Substring(0, password.Length - 1);
            }

            CheckInput();
        }

        /// <summary>
        /// Colours the underline according to whether the entry is empty. The first password.Length
        /// slots show an asterisk and the rest show a circle; for example, 2 characters give 2
        /// asterisks and 4 circles.
        /// </summary>
        private void CheckInput()
        {
            if (password.Length > 0)
            {
                line.color = new Color(0.9803922f, 0.8823529f, 0, 1);
            }
            else
            {
                line.color = new Color(0.9019608f, 0.9019608f, 0.9019608f, 1);
            }
            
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
            }
        }

        /// <summary>
        /// Expects a ResetDigitCodeData. It stores deep copies of its keypad and limit, so later
        /// changes to the incoming data do not reach this screen.
        /// </summary>
        internal override void ResetDigitCode(BaseData data)
        {
            password = "";
            CheckInput();

            ResetDigitCodeData resetData = data as ResetDigitCodeData;
            uiData.keypad = resetData.keypad.ConvertAll(k => DigitCodeData.DeepCopy(k));
            uiData.keypad_limit = DigitCodeData.DeepCopy(resetData.keypad_limit);
            SetImage();

            SetTimer();
        }

        /// <summary>
        /// Decodes the file at the first keypad's path into a new sprite and destroys the previous
        /// sprite and its texture. It throws when the file is absent. The file is deleted after
        /// reading, so every call needs a freshly written file.
        /// </summary>
        private void SetImage()
        {
            string path = uiData.keypad[0].path;
            if (File.Exists(path))
            {
                var bytes = File.ReadAllBytes(path);
                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                bool isLoaded = texture.LoadImage(bytes);
                if (isLoaded)
                {
                    if (keypadSprite != null)
                    {
                        Destroy(keypadSprite.texture);
                        Destroy(keypadSprite);
                    }
                    keypadSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.0f, 0.0f), 100.0f);
                    keypadImage.sprite = keypadSprite;
                }
                else
                {
                    Destroy(texture);
                }

                // StartCoroutine runs the routine up to its first yield at once, so the file is
                // deleted before this method returns.
                StartCoroutine(DeleteCacheFile(path)); // 캐싱 파일 삭제
            }
            else
            {
                throw new NullReferenceException("ImageFile is Missing");
            }
        }

        private IEnumerator DeleteCacheFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);

            yield return null;
        }

        private void SetTimer()
        {
            // A single MonoTimer component is added on first use and reused afterwards, so a reset
            // restarts that timer instead of adding another one.
            if (timer == null) timer = gameObject.AddComponent<MonoTimer>();
            
            // The limit's time value is multiplied by 60 before it is passed to the timer. When
            // the timer fires, the limit's action is reported.
            timer.SetTimer(uiData.keypad_limit.time * 60, TimerAction);
        }

        private void TimerAction()
        {
            RequestAction(uiData.keypad_limit.action.ToActionType(), null);
        }
    }
}
