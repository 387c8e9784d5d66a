/*
 * Opens web content through the native layer: in-app pages with or without a session, the notice
 * page, a cafe page and the external browser. Each of these is an asynchronous broker request
 * whose reply reaches an optional callback. Calls that show a page return the reply as a string in
 * Content on success, while the browser calls return status only. SetViewSize is the one
 * synchronous call and applies only on the Windows environment.
 */
using System;
using System.Collections.Generic;

using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;


namespace MidaVex.API
{
    public sealed class MILATRAWeb
    {
        /// <summary>
        /// The url is sent as given, null included. On success Content is the reply passed through
        /// Convert.ToString, where a null reply becomes an empty string.
        /// </summary>
        public static void ShowInApp(string url, MILATRAResultCallback<string> callback)
        {
            BrokerManager.RequestAsync("Tube://Web.showInApp",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "url", url }
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult<string>(apiResult);
                if(result.IsSuccess)
                {
                    result.Content = Convert.ToString(apiResult.ResultValue);
                }

                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// Differs from ShowInApp only in the route it calls.
        /// </summary>
        public static void ShowInAppWithSession(string url, MILATRAResultCallback<string> callback)
        {
            BrokerManager.RequestAsync("Tube://Web.showInAppWithSession",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "url", url }
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult<string>(apiResult);
                if(result.IsSuccess)
                {
                    result.Content = Convert.ToString(apiResult.ResultValue);
                }

                callback?.Invoke(result);
            });
        }

        public static void ShowNotice(string url = null, MILATRAResultCallback<string> callback=null)
        {
            BrokerManager.RequestAsync("Tube://Web.showNotice",
            ()=>
            {
                // A null url and an empty url both drop the key, so ShowNotice() and
                // ShowNotice("") send the same empty dictionary.
                if (string.IsNullOrEmpty(url))
                {
                    return new Dictionary<string, object>
                    {
                    };
                }
                else
                {
                    return new Dictionary<string, object>
                    {
                        { "url", url }
                    };
                }
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult<string>(apiResult);
                if(result.IsSuccess)
                {
                    result.Content = Convert.ToString(apiResult.ResultValue);
                }

                callback?.Invoke(result);
            });
        }

        public static void DaumCafe(string url = null, MILATRAResultCallback<string> callback = null)
        {
            BrokerManager.RequestAsync("Tube://Web.daumCafe",
            ()=>
            {
                var dic = new Dictionary<string, object>{};
                // Only null drops the key here: DaumCafe("") still sends "url" with an empty
                // value, unlike ShowNotice.
                if (url != null)
                {
                    dic["url"] = url;
                }
                return dic;
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult<string>(apiResult);
                if(result.IsSuccess)
                {
                    result.Content = Convert.ToString(apiResult.ResultValue);
                }

                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// callback defaults to null here, while OpenBrowserWithSession needs the argument passed
        /// explicitly, though null is still accepted there.
        /// </summary>
        public static void OpenBrowser(string url, MILATRAResultCallback callback=null)
        {
            BrokerManager.RequestAsync("Tube://Web.openBrowser",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "url", url }
                };
            },
            (ResponseBody apiResult) =>
            {
                // No payload is read, and only the status in MILATRAResult reaches the callback.
                var result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }

        public static void OpenBrowserWithSession(string url, MILATRAResultCallback callback)
        {
            BrokerManager.RequestAsync("Tube://Web.openBrowserWithSession",
            ()=>
            {
                return new Dictionary<string, object>
                {
                    { "url", url }
                };
            },
            (ResponseBody apiResult) =>
            {
                var result = new MILATRAResult(apiResult);
                callback?.Invoke(result);
            });
        }

        /*
        * 윈도우 플레이어 용
        */
        public static bool SetViewSize(int width, int height)
        {
            // Outside the Windows environment this returns false without any request, so false can
            // mean either that the native layer declined or that the call is not supported.
            if(!SdkRuntimePlatform.IsWindowsEnviroment(SdkGameObject.Config.editor.useWindowsSdk)) { return false; }

            ResponseBody apiResult = BrokerManager.RequestSync("Tube://System.setViewSize",
                                        ()=>
                                        {
                                            return new Dictionary<string, object>
                                            {
                                                { "width", width },
                                                { "height", height }
                                            };
                                        });
            object resultValue = apiResult.ResultValue;
            // Unlike the other calls here, nothing is caught, so a broker exception reaches the
            // caller. A null ResultValue converts to false.
            return Convert.ToBoolean(resultValue);
        }
    }
}
