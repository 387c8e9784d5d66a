using System;
using System.Collections.Generic;
using Midavex.Impl.Unity;
using Midavex.Internal;
using Midavex.SDK.Internal;
using UnityEngine;
using Logger = Midavex.Internal.Logger;

namespace Midavex.SDK
{
	/// <summary>
	/// Provides the entry point to Midavex CS (Customer Support)
	/// </summary>
    public sealed class KGSupport
    {
	    /// <summary>
	    /// Show CSView
	    /// </summary>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    private static void _ShowCSView(Action<KGResult, string> callback)
	    {
            using (new Logger())
            {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowCSView(
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showCSView",
					delegate {
						return new Dictionary<string, object>();
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
			}
        }

	    /// <summary>
	    /// Show CSView
	    /// </summary>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowCSView(KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowCSView((x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView to go to option specific notice page
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowNoticeView(string noticeKey, Action<KGResult, string> callback)
	    {
            using (new Logger())
            {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowNoticeView(
						noticeKey,
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showNoticeView",
					delegate {
						var parameters = new Dictionary<string, object>();
						parameters.Add("noticeKey", noticeKey);
						return parameters;
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
            }
        }

	    /// <summary>
	    /// Show CSView to go to option specific notice page
	    /// </summary>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowNoticeView(string noticeKey, KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowNoticeView(noticeKey, (x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView to go to option specific notice page
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowNoticeView(Action<KGResult, string> callback)
	    {
            using (new Logger())
            {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowNoticeView(
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showNoticeView",
					delegate {
						return new Dictionary<string, object>();
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
            }
        }

	    /// <summary>
	    /// Show CSView to go to option specific notice page
	    /// </summary>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowNoticeView(KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowNoticeView((x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView to go to notice page in next 1 day
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowNoticeViewForOneDay(Action<KGResult, string> callback)
	    {
            using (new Logger())
            {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowNoticeView(
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showNoticeViewForOneDay",
					delegate {
						return new Dictionary<string, object>();
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
            }
        }

	    /// <summary>
	    /// Show CSView to go to notice page in next 1 day
	    /// </summary>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowNoticeViewForOneDay(KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowNoticeViewForOneDay((x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView to go to option specific notice page in next 1 day
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowNoticeViewForOneDay(string noticeKey, Action<KGResult, string> callback)
	    {
            using (new Logger())
            {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowNoticeView(noticeKey,
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showNoticeViewForOneDay",
					delegate {
						var parameters = new Dictionary<string, object>();
						parameters.Add("noticeKey", noticeKey);
						return parameters;
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
            }
        }

	    /// <summary>
	    /// Show CSView to go to option specific notice page in next 1 day
	    /// </summary>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowNoticeViewForOneDay(string noticeKey, KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowNoticeViewForOneDay(noticeKey, (x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView to go to moment of event winner
		/// </summary>
		/// <param name="eventKey">The key of event</param>
		private static void _ShowEventView(string eventKey, Action<KGResult, string> callback)
	    {
            using (new Logger())
            {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowEventView(
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showEventWinningResultView",
					delegate {
						var parameters = new Dictionary<string, object>();
						parameters.Add("eventKey", eventKey);
						return parameters;
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
			}
        }

	    public static void ShowEventView(string eventKey)
	    {
	    	KGSupport._ShowEventView(eventKey, null);
        }

	    public static void ShowEventView(string eventKey, Action<KGResult, string> callback)
	    {
	    	KGSupport._ShowEventView(eventKey, callback);
        }
		
		/// <summary>
		/// Show CSView to go to event web page
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowEventWall(Action<KGResult, string> callback)
	    {
            using (new Logger()) {
				string deepLinkUrl = null;
				InterfaceBroker.RequestAsync(
					"Zinny://Support.showEventWall",
					delegate {
						return new Dictionary<string, object>();
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
			}
        }

	    public static void ShowEventWall(KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowEventWall((x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView to go to notice page only
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowNoticeOnlyView(Action<KGResult, string> callback)
	    {
            using (new Logger()) {
				string deepLinkUrl = null;
				InterfaceBroker.RequestAsync(
					"Zinny://Support.showNoticeOnlyView",
					delegate {
						return new Dictionary<string, object>();
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
			}
        }

	    public static void ShowNoticeOnlyView(KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowNoticeOnlyView((x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show game/platform customized web page by given url
		/// </summary>
		/// <param name="url">Url of the web page. It only can point to web page in game/platform</param>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowInAppWebView(string url, Action<KGResult, string> callback)
	    {
            using (new Logger()) {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowInAppWebView(url,
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showInAppWebView",
					delegate {
						var parameters = new Dictionary<string, object>();
						parameters.Add("url", url);
						return parameters;
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
			}
        }

	    /// <summary>
	    /// Show game/platform customized web page by given url
	    /// </summary>
	    /// <param name="url">Url of the web page. It only can point to web page in game/platform</param>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowInAppWebView(string url, Action<KGResult, string> callback)
	    {
			KGSupport._ShowInAppWebView(url, callback);
        }
		
		/// <summary>
		/// Show CSView to go to community page
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowCommunityView(Action<KGResult, string> callback)
	    {
            using (new Logger())
            {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowCommunityView(
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showCommunityView",
					delegate {
						return new Dictionary<string, object>();
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
            }
        }

	    /// <summary>
	    /// Show CSView to go to community page
	    /// </summary>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowCommunityView(KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowCommunityView((x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView after moving to the option specific community page
		/// </summary>
		/// <param name="pageCode">Page to show</param>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowCommunityView(string pageCode, Action<KGResult, string> callback)
	    {
            using (new Logger()) {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) { 
					Impl.Unity.KGSupport.ShowCommunityView(pageCode,
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showCommunityView",
					delegate {
						var parameters = new Dictionary<string, object>();
						parameters.Add("pageCode", pageCode);
						return parameters;
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
            }
        }

	    /// <summary>
	    /// Show CSView after moving to the option specific community page
	    /// </summary>
		/// <param name="pageCode">Page to show</param>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowCommunityView(string pageCode, KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowCommunityView(pageCode, (x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView after moving to the option specific post page
		/// </summary>
		/// <param name="articleId">Post id to show</param>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowCommunityView(long articleId, Action<KGResult, string> callback)
	    {
            using (new Logger()) {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) { 
					Impl.Unity.KGSupport.ShowCommunityView(articleId,
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showCommunityView",
					delegate {
						var parameters = new Dictionary<string, object>();
						parameters.Add("articleId", articleId);
						return parameters;
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
            }
        }

	    /// <summary>
	    /// Show CSView after moving to the option specific post page
	    /// </summary>
		/// <param name="articleId">Post id to show</param>
	    /// <param name="callback">The callback to be invoked after the CS has been shown</param>
	    public static void ShowCommunityView(long articleId, KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowCommunityView(articleId, (x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Show CSView to go to gacha odds page
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowGachaOddsView(Action<KGResult, string> callback)
	    {
            using (new Logger()) {
				string deepLinkUrl = null;
				if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
					Impl.Unity.KGSupport.ShowGachaOddsView(
						delegate(Impl.NZResult result, String deeplink) {
							if (callback != null) {
								callback(new KGResult(result), deeplink);
							}
						}
					);
					return;
				}

				InterfaceBroker.RequestAsync(
					"Zinny://Support.showGachaOddsView",
					delegate {
						return new Dictionary<string, object>();
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = Convert.ToString(content["deepLinkUrl"]);
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
			}
        }

	    public static void ShowGachaOddsView(KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowGachaOddsView((x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Move to the daum cafe of game
		/// </summary>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowDaumCafeView(Action<KGResult, string> callback) {
            using (new Logger()) {
				string deepLinkUrl = null;
				InterfaceBroker.RequestAsync(
					"Zinny://Support.showDaumCafeView",
					delegate {
						return new Dictionary<string, object>();
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
			}
        }

	    public static void ShowDaumCafeView(KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowDaumCafeView((x, y) => { if (callback != null) callback(x, y); });
        }
		
		/// <summary>
		/// Move to the daum cafe of game and to show specific article
		/// </summary>
		/// <param name="url">Url of daum cafe article to show. It only can point to daum cafe article in game</param>
		/// <param name="callback">The callback to be invoked after the CS has been shown</param>
		private static void _ShowDaumCafeView(string url, Action<KGResult, string> callback) {
            using (new Logger()) {
				string deepLinkUrl = null;
				InterfaceBroker.RequestAsync(
					"Zinny://Support.showDaumCafeView",
					delegate {
						var parameters = new Dictionary<string, object>();
						parameters.Add("url", url);
						return parameters;
					},
					delegate(Dictionary<string, object> content) {
						deepLinkUrl = (string) content["deepLinkUrl"];
					},
					delegate(KGResult result) {
						if (callback != null) {
							callback(result, deepLinkUrl);
						}
					}
				);
			}
        }

	    public static void ShowDaumCafeView(string url, KGResultWithDeepLinkUrlCallback callback)
	    {
			KGSupport._ShowDaumCafeView(url, (x, y) => { if (callback != null) callback(x, y); });
        }
	}
}
