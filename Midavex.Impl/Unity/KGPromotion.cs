/*
 * Shows server-provided promotion popups and simple login, connect, logout and unregister dialogs
 * in Unity. ShowStartingPromotionPopups loads the starting promotions and skips any already marked
 * as shown today, using a timestamp history kept in PlayerPrefs. For each remaining promotion,
 * ShowPromotionUI instantiates a prefab and wires its buttons to a KGPromotionUI component. Each
 * popup reports back through a callback that counts closed popups, picks a deep link from applied
 * promotions, and calls the caller once every promotion is accounted for. The dialog components
 * only forward button presses to a callback and destroy themselves when Close is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl.Common;

namespace Midavex.Impl.Unity {
	public class KGPromotion {
	    /// <summary>
	    /// These prefixes are matched case-insensitively against the start of a promotion's link
	    /// URL in ShowStartingPromotionPopups.
	    /// </summary>
	    private static readonly string midavexLinkUrl = "midavexlink://";
	    private static readonly string appstoreUrl1 = "https://itunes.apple.com";
	    private static readonly string appstoreUrl2 = "http://itunes.apple.com";
	    private static readonly string appstoreUrl3 = "https://appsto.re";
	    private static readonly string appstoreUrl4 = "http://appsto.re";
		/// <summary>
		/// This prefix must be tested before zinnyUri, because every URL that starts with it also
		/// starts with zinnyUri.
		/// </summary>
		private static readonly string zinnyExecuteUri = "zinny://executeuri";
		private static readonly string zinnyUri = "zinny://";
    
	    /// <summary>
	    /// Component added at runtime to the instantiated promotion prefab; its callback receives
	    /// the component itself and whether the promotion was applied.
	    /// </summary>
	    public class KGPromotionUI : MonoBehaviour {
	        public Action<KGPromotionUI, bool> callback;
            public bool isChecked = false;
			bool isApplied = false;
	        UnityEngine.UI.RawImage image;
            
	        Midavex.Impl.KGPromotion _promotion;
	        /// <summary>
	        /// The setter also caches the RawImage under Layer/Image, so it must be assigned before
	        /// LoadPromotionImage runs.
	        /// </summary>
	        public Midavex.Impl.KGPromotion promotion {
				get {
					return _promotion;
				}

				set {
					_promotion = value;
					image = transform.Find ("Layer").Find ("Image").GetComponent<UnityEngine.UI.RawImage> ();
				}
			}
            
	        /// <summary>
	        /// Downloads the texture and shows it on the cached RawImage; on failure it only logs,
	        /// leaving the image empty.
	        /// </summary>
	        IEnumerator LoadImage(string url) {
	            WWW www = new WWW(url);
	            yield return www;
	            if (www.error == null) {
	                image.texture = www.texture;
	            } else {
	                KGDebug.Error(www.error);
	            }
	            www.Dispose();
	        }
    
            /// <summary>
            /// Prefers the portrait image and falls back to landscape only when the portrait URL is
            /// null or empty.
            /// </summary>
            public void LoadPromotionImage() {
                string imageUrl = "";
                if (!string.IsNullOrEmpty(promotion.portraitImageUrl)) {
                    imageUrl = promotion.portraitImageUrl;
                } else {
                    imageUrl = promotion.landscapeImageUrl;
                }
                StartCoroutine(LoadImage(imageUrl));
            }

			/// <summary>
			/// Only promotions whose apply type is Click are applied here; isApplied changes only
			/// if the asynchronous apply reports success.
			/// </summary>
			public void OnPromotionClicked() {
				if (promotion.applyType == Impl.KGPromotion.KGPromotionApplyType.Click) {
	                Impl.KGPromotion.Apply(promotion.sequence, (result) => {
	                    if (result.isSuccess) {
							isApplied = true;
	                    }
	                });
				}
			}

            /// <summary>
            /// Unchecking does nothing. Checking records the promotion as shown today and then
            /// fires the callback, which in the starting flow closes the popup.
            /// </summary>
            public void OnToggle(bool isOn) {
                if (isOn) {
                    isChecked = isOn;
                    if (isChecked) {
	                    AddShownPromotion(promotion.sequence);
	                }
	                callback(this, isApplied);
                }
	        }

	        /// <summary>
	        /// Records the shown date only when the toggle was checked, so an unchecked close lets
	        /// the promotion appear again the same day.
	        /// </summary>
	        public void OnClose() {
                if (isChecked) {
	                AddShownPromotion(promotion.sequence);
	            }
	            callback(this, isApplied);
	        }
            
	        public void Close() {
	            Destroy(this.gameObject);
	        }
			/// <summary>
			/// Runs after the queued setup in ShowPromotionUI has assigned the promotion; Show-type
			/// promotions are applied as soon as the popup appears.
			/// </summary>
			void Start() {
				if (promotion != null && promotion.applyType == Impl.KGPromotion.KGPromotionApplyType.Show) {
					KGDebug.Debug ("Impl.KGPromotion.Apply");
					Impl.KGPromotion.Apply(promotion.sequence, (result) => {
						if (result.isSuccess) {
							isApplied = true;
						}
					});
				}
			}
	    }

	    /// <summary>
	    /// Immediate-mode popup that steps through a list of promotions one at a time, advancing
	    /// with each OK press and calling callback after the last one.
	    /// </summary>
	    private class StartingPromotionsUI : MonoBehaviour {
	        public Action callback { get; set; }
	        Vector2 scroll { get; set; }
	        public List<NZPromotion> promotions { get; set; }
	        Texture2D image { get; set; }
	        int cursor { get; set; }

	        public StartingPromotionsUI() {
	            // Starts at -1 so the first LoadNext call moves to index 0.
	            cursor = -1;
	        }

	        void Start() {
	            LoadNext();
	        }

	        /// <summary>
	        /// An empty list closes at once: cursor becomes 0, and 0 &lt;= 0 is true.
	        /// </summary>
	        void LoadNext() {
	            image = null;
	            // Stopping running downloads keeps a slow earlier image from appearing over the
	            // next promotion.
	            StopAllCoroutines();
	            cursor++;
	            if (promotions.Count <= cursor) {
	                Close();
	            } else {
	                NZPromotion promotion = promotions[cursor];
	                string imageUrl = promotion.landscapeImageUrl;
	                // Unlike KGPromotionUI, this prefers landscape and falls back to portrait only
	                // when the landscape URL is null.
	                if (imageUrl == null) {
	                    imageUrl = promotion.portraitImageUrl;
	                }
	                StartCoroutine(LoadImage(imageUrl));
	                if (promotion.applyType == NZPromotion.NZPromotionApplyType.Show) {
	                    // The apply result is ignored.
	                    promotion.Apply((_) => {
	                    });
	                }
	            }
	        }

	        void Close() {
	            callback();
	            Destroy(this.gameObject);
	        }

	        IEnumerator LoadImage(string url) {
	            WWW www = new WWW(url);
	            yield return www;
	            if (www.error == null) {
	                image = www.texture;
	            } else {
	                KGDebug.Error(www.error);
	                // A failed download skips straight to the next promotion instead of showing an
	                // empty box.
	                LoadNext();
	            }
	        }

	        void OnGUI() {
	            int height = 230;
	            // The 230-pixel box is centred vertically; on a 1080-pixel-high screen, top is 540
	            // - 115 = 425.
	            int top = Screen.height / 2 - height / 2;
	            GUI.Box(new Rect(10, top, Screen.width - 20, height), "");
	            GUILayout.BeginArea(new Rect(20, top, Screen.width - 40, height));
	            if (image != null) {
	                GUI.DrawTexture(new Rect(0, 10, Screen.width - 30, 180), image);
	            }
	            // The 200-pixel space pushes the OK button below the 180-pixel image drawn at y
	            // 10.
	            GUILayout.Space(200);
	            GUILayout.BeginHorizontal();
	            if (GUILayout.Button("OK")) {
	                LoadNext();
	            }
	            GUILayout.EndHorizontal();
	            GUILayout.EndArea();
	        }
	    }

	    /// <summary>
	    /// Quit-confirmation popup that can show one promotion image above its OK and Cancel
	    /// buttons.
	    /// </summary>
	    private class EndingPromotionsUI : MonoBehaviour {
	        public Action callback { get; set; }
	        Vector2 scroll { get; set; }
	        Texture2D image { get; set; }

	        public void SetPromotion(NZPromotion promotion) {
	            // Only the landscape URL is used.
	            StartCoroutine(LoadImage(promotion.landscapeImageUrl));
	        }

	        IEnumerator LoadImage(string url) {
	            WWW www = new WWW(url);
	            yield return www;
	            if (www.error == null) {
	                image = www.texture;
	            } else {
	                KGDebug.Error(www.error);
	            }
	        }

	        void OnGUI() {
	            int width = Screen.width - 20;
	            if (Screen.width >= Screen.height) {
	                // On wide screens the box is 40% of the width but at least 400 pixels: 1920
	                // wide gives 768, and 800 wide gives 400.
	                width = Math.Max((int)(Screen.width * 0.4), 400);
	            }
	            // Without an image the box shrinks to 50 pixels, enough for the label and the
	            // buttons.
	            int height = image == null ? 50 : 250;
	            int left = Screen.width / 2 - width / 2;
	            int top = Screen.height / 2 - height / 2;
	            GUI.Box(new Rect(left, top, width, height), "");
	            GUILayout.BeginArea(new Rect(left + 10, top, width - 10, height));
	            GUILayout.Label("Do you want to quit the game?");
	            if (image != null) {
	                GUI.DrawTexture(new Rect(0, 30, width - 30, 180), image);
	                GUILayout.Space(200);
	            }
	            GUILayout.BeginHorizontal();
	            if (GUILayout.Button("OK")) {
	                callback();
	                Destroy(this.gameObject);
	                // In the editor, Debug.Break pauses play mode instead of quitting.
	                if (Application.isEditor) {
	                    Debug.Break();
	                } else {
	                    Application.Quit();
	                }
	            }
	            if (GUILayout.Button("Cancel")) {
	                callback();
	                Destroy(this.gameObject);
	            }
	            GUILayout.EndHorizontal();
	            GUILayout.EndArea();
	        }
	    }
    
        /// <summary>
        /// Unity objects must be created on the main thread, so all setup is queued there.
        /// </summary>
        public static void ShowPromotionUI(Impl.KGPromotion promotion, Action<KGPromotionUI, bool> callback) {
            KGAsyncManager.instance.QueueOnMainThread(() => {
                GameObject go = Resources.Load<GameObject>("KGPromotionUI");
                go = (GameObject) UnityEngine.Object.Instantiate(go);
                KGPromotion.KGPromotionUI ui = (go.transform.gameObject).AddComponent<KGPromotion.KGPromotionUI>();
                
                ui.transform.Find("Layer").Find("Image").GetComponent<Button>().onClick.AddListener(ui.OnPromotionClicked);
                ui.transform.Find("Layer").Find("Toggle").GetComponent<Toggle>().onValueChanged.AddListener(ui.OnToggle);
                // Starts the toggle unchecked. OnToggle ignores false, so any change event raised
                // here has no effect.
                ui.transform.Find("Layer").Find("Toggle").GetComponent<Toggle>().isOn = false;
                ui.transform.Find("Layer").Find("CloseButton").GetComponent<Button>().onClick.AddListener(ui.OnClose);

                // Must come before LoadPromotionImage, because the setter caches the RawImage that
                // the image loader writes to.
                ui.promotion = promotion;
		        
                ui.LoadPromotionImage();
                // Wraps the caller's callback so a null callback is simply skipped.
                ui.callback = (_, apply) => {
                    if (callback != null) {
                        callback(ui, apply);
                    }
                };
                
            }); 
        }

        /// <summary>
        /// PlayerPrefs key whose value is a JSON object mapping each promotion sequence, as a
        /// string, to the ticks of when it was last marked shown.
        /// </summary>
        static readonly string keyPromotionShown = "promotionShownHistory";

	    /// <summary>
	    /// Reads the existing history or starts empty, then overwrites this sequence's entry with
	    /// the current local time in ticks. For example, sequence 7 becomes the key "7".
	    /// </summary>
	    static void AddShownPromotion(int sequence) {
            Dictionary<string, object> promotionTodayShown = new Dictionary<string, object>();
            string previousShownDateJson = Common.PlayerPrefs.GetString(keyPromotionShown, null);
            if (!string.IsNullOrEmpty(previousShownDateJson)) {
                promotionTodayShown = KGJson.JsonToObject<Dictionary<string, object>>(previousShownDateJson);
            }
            promotionTodayShown["" + sequence] = System.DateTime.Now.Ticks.ToString();
            Common.PlayerPrefs.SetString(keyPromotionShown, KGJson.ObjectToJson(promotionTodayShown));
        }

        /// <summary>
        /// Returns true when there is no history or no entry for this sequence. Otherwise it
        /// returns false only if the stored time falls on today's calendar date.
        /// </summary>
        static bool SholudShowPromotion(int sequence) {
            string previousShownDateJson = Common.PlayerPrefs.GetString(keyPromotionShown, null);
            if (previousShownDateJson == null || string.IsNullOrEmpty(previousShownDateJson)) 
            {
                return true;
            }

            Dictionary<string, object> promotionTodayShown = KGJson.JsonToObject<Dictionary<string, object>> (previousShownDateJson);
            object ticks;
            if (!promotionTodayShown.TryGetValue (sequence.ToString (), out ticks)) {
                return true;
            }
            string ticksString = System.Convert.ToString (ticks);

            // The value is stored as a tick string, so it is converted back to Int64 to rebuild
            // the DateTime.
            DateTime previousDate = new System.DateTime (System.Convert.ToInt64(ticksString));
            DateTime currentDate = System.DateTime.Today;

            // Comparing day, month and year means a promotion marked shown at 23:59 appears again
            // from midnight.
            if (previousDate.Day == currentDate.Day && previousDate.Month == currentDate.Month && previousDate.Year == currentDate.Year) {
                KGDebug.Debug ("ReadDate is same as Today. No need to show promotion");
                return false;
            } else {
                return true;
            }
        }
    

    	/// <summary>
    	/// Requests the starting promotions and shows a popup for each one not yet shown today. It
    	/// then reports the result and a deep link after every promotion has been either skipped or
    	/// closed.
    	/// </summary>
    	[ResponseId("deepLinkUrl")]
		public static void ShowStartingPromotionPopups(Action<NZResult, string> callback) {
			Impl.KGPromotion.LoadPromotions (Impl.KGPromotion.KGPromotionType.Starting, (result, promotions) => {
                // deepLinkUrl and readCount are shared by every popup's closure. The last applied
                // promotion to close decides the final link.
                string deepLinkUrl = "";
                int readCount = 0;
				if (result.isSuccess) {
					// With no promotions the loop does nothing, so this call is the only one made.
					if (promotions.Count == 0) {
						callback(result, deepLinkUrl);
					}
					foreach (var promotion in promotions) {
                        if (SholudShowPromotion (promotion.sequence)) {
                            ShowPromotionUI (promotion, (ui, apply) => {
                                if (apply) {
                                    if (!string.IsNullOrEmpty (promotion.linkUrl)) {
                                        // The link categories are checked in order. midavexlink
                                        // and zinny URLs are kept as the deep link, except zinny
                                        // execute URIs. Store links are opened here and cleared,
                                        // and anything else is cleared.
                                        if (string.Compare (promotion.linkUrl, 0, midavexLinkUrl, 0, midavexLinkUrl.Length, true) == 0) {
                                            deepLinkUrl = promotion.linkUrl;
                                        } else if (string.Compare (promotion.linkUrl, 0, appstoreUrl1, 0, appstoreUrl1.Length, true) == 0 ||
                                            string.Compare (promotion.linkUrl, 0, appstoreUrl2, 0, appstoreUrl2.Length, true) == 0 ||
                                            string.Compare (promotion.linkUrl, 0, appstoreUrl3, 0, appstoreUrl3.Length, true) == 0 ||
                                            string.Compare (promotion.linkUrl, 0, appstoreUrl4, 0, appstoreUrl4.Length, true) == 0) {
                                            Application.OpenURL (promotion.linkUrl);
                                            deepLinkUrl = "";
                                        } else if (string.Compare (promotion.linkUrl, 0, zinnyExecuteUri, 0, zinnyExecuteUri.Length, true) == 0) {
											deepLinkUrl = "";
										} else if (string.Compare (promotion.linkUrl, 0, zinnyUri, 0, zinnyUri.Length, true) == 0) {
											deepLinkUrl = promotion.linkUrl;
										} else {
											deepLinkUrl = "";
										}
                                    }
                                }

                                readCount++;
                                // The caller is notified exactly when the count reaches the number
                                // of promotions. Popups and skipped promotions both count, so
                                // callback runs once.
                                if (readCount == promotions.Count) {
                                    callback(result, deepLinkUrl);
                                }
                                // The popup is destroyed only after the count has been updated.
                                ui.Close();
                            });
                        } else {
                            readCount++;
                            if (readCount == promotions.Count) {
                                callback(result, deepLinkUrl);
                            }
                        }
					}
				} else {
					// On a failed load the caller receives the failed result and an empty link.
					callback(result, deepLinkUrl);
				}
			});
		}

    	[ResponseId("deepLinkUrl")]
	    public static void ShowEndingPromotionPopup(Action<NZResult, string> callback) {
	        callback(new NZResult(NZResult.NZResultCode.NotSupported), "Not Supported In Unity Editor");
	    }
	}

	/// <summary>
	/// Login dialog whose buttons report success together with the chosen identity provider code.
	/// Cancel reports false with a null code, and the caller closes the dialog.
	/// </summary>
	public class KGLoginUI : MonoBehaviour {
		public Action<KGLoginUI, bool, string> callback;

		public void OnLoginObnenix() {
			callback(this, true, KGIdpCode.Obnenix);
		}
		
		public void OnLoginFacebook() {
			callback(this, true, KGIdpCode.Facebook);
		}

	    public void OnLoginGoogle() {
			callback(this, true, KGIdpCode.Google);
		}

		public void OnLoginGuest() {
			callback(this, true, KGIdpCode.Guest);
		}
		
		public void OnCancel() {
			callback(this, false, null);
		}
			
		public void Close() {
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Same pattern as KGLoginUI, limited to two providers.
	/// </summary>
	public class KGConnectUI : MonoBehaviour {
		public Action<KGConnectUI, bool, string> callback;

		public void OnConnectObnenix() {
			callback(this, true, KGIdpCode.Obnenix);
		}
		
		public void OnConnectFacebook() {
			callback(this, true, KGIdpCode.Facebook);
		}

		public void OnCancel() {
			callback(this, false, null);
		}
			
		public void Close() {
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Logout confirmation that shows the icon of the current provider and reports the user's
	/// choice as a bool.
	/// </summary>
	public class KGLogoutUI : MonoBehaviour {
		public Action<KGLogoutUI, bool> callback;

		public GameObject googleObject;
		public GameObject obnenixObject;
		public GameObject facebookObject;
		public GameObject guestObject;

		/// <summary>
		/// Compares the code case-insensitively and activates the matching object. An unknown or
		/// null code activates nothing.
		/// </summary>
		public void SetIdpCode(string idpCode) {
			if (String.Compare (idpCode, KGIdpCode.Obnenix, true) == 0) {
				obnenixObject.SetActive (true);
			} else if(String.Compare (idpCode, KGIdpCode.Facebook, true) == 0) {
				facebookObject.SetActive (true);
			} else if(String.Compare (idpCode, KGIdpCode.Google, true) == 0) {
				googleObject.SetActive (true);
			} else if(String.Compare (idpCode, KGIdpCode.Guest, true) == 0) {
				guestObject.SetActive (true);
			}
		}

		public void OnLogout() {
			callback(this, true);
		}
		
		public void OnCancel() {
			callback(this, false);
		}
			
		public void Close() {
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Account deletion confirmation with the same provider icon handling as KGLogoutUI.
	/// </summary>
	public class KGUnregisterUI : MonoBehaviour {
		public Action<KGUnregisterUI, bool> callback;

		public GameObject googleObject;
		public GameObject obnenixObject;
		public GameObject facebookObject;
		public GameObject guestObject;

		/// <summary>
		/// Same case-insensitive matching as KGLogoutUI.SetIdpCode; unmatched codes change nothing.
		/// </summary>
		public void SetIdpCode(string idpCode) {
			if (String.Compare (idpCode, KGIdpCode.Obnenix, true) == 0) {
				obnenixObject.SetActive (true);
			} else if(String.Compare (idpCode, KGIdpCode.Facebook, true) == 0) {
				facebookObject.SetActive (true);
			} else if(String.Compare (idpCode, KGIdpCode.Google, true) == 0) {
				googleObject.SetActive (true);
			} else if(String.Compare (idpCode, KGIdpCode.Guest, true) == 0) {
				guestObject.SetActive (true);
			}
		}

		public void OnUnregister() {
			callback(this, true);
		}
		
		public void OnCancel() {
			callback(this, false);
		}
			
		public void Close() {
			Destroy(this.gameObject);
		}
	}
}
