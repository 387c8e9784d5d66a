/*
 * Exposes static checks and requests for device security and a second password, each sent as a
 * named request through BrokerManager with an empty argument dictionary. The two properties block
 * on RequestSync and turn the raw value straight into a bool. The methods use RequestAsync and
 * pass a MILATRAResult to the caller's callback. Register2ndPassword and IsAllowedAccess first
 * read the offEngineUIKey option: when it is unset they go through SecurityUIManager instead of
 * the broker.
 */
using System;
using System.Collections.Generic;
using static MidaVex.Core.Debug;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity.InterfaceBroker;
using MidaVex.Security;

namespace MidaVex.API
{
    /// <summary>
    /// 게임 보안
    /// </summary>
    public sealed class MILATRAProtection
    {
        /// <summary>
        /// 보안 접근 가능 여부
        /// </summary>
        public static bool IsEnableDeviceSecurity
        {
            // Blocks on RequestSync and does not check for success, so the raw ResultValue goes
            // straight to Convert.ToBoolean. That call gives false for null, parses "True" or
            // "False" text, and throws FormatException on any other string.
            get
            {
                var brokerResult = Core.Unity.InterfaceBroker.BrokerManager.RequestSync("Tube://Protection.isEnableDeviceSecurity",
                    () => new Dictionary<string, object>());

                object brokerResultValue = brokerResult.ResultValue;
                return Convert.ToBoolean(brokerResultValue);
            }
        }

        /// <summary>
        /// 2차 비밀번호 설정 가능 여부
        /// </summary>
        public static bool IsEnable2ndPassword
        {
            // Same synchronous pattern as IsEnableDeviceSecurity, against the second-password
            // request path, so a null result also reads as false.
            get
            {
                var brokerResult = Core.Unity.InterfaceBroker.BrokerManager.RequestSync("Tube://Protection.isEnable2ndPassword",
                    () => new Dictionary<string, object>());

                object brokerResultValue = brokerResult.ResultValue;
                return Convert.ToBoolean(brokerResultValue);
            }
        }

        /// <summary>
        /// 보호 기기 보안 등록 여부
        /// </summary>
        public static void IsRegisteredDeviceSecurity(MILATRAResultCallback<bool> callback)
        {
            // Returns at once and the lambda runs when the broker answers. The argument factory
            // yields an empty dictionary, so the request carries no parameters.
            BrokerManager.RequestAsync("Tube://Protection.isRegisteredDeviceSecurity",
                () => new Dictionary<string, object>(), (Core.RawResult.ResponseBody apiResult) =>
                {
                    MILATRAResult<bool> result = new MILATRAResult<bool>(apiResult);
                    // Content is filled only on success. On failure the callback still gets the
                    // result, with Content as the constructor left it, so callers must check
                    // IsSuccess before reading it.
                    if (result.IsSuccess)
                    {
                        result.Content = Convert.ToBoolean(apiResult.ResultValue);
                    }
                    
                    // A null callback is allowed: the request is still sent and its result is
                    // dropped.
                    callback?.Invoke(result);
                });
        }

        /// <summary>
        /// 최초 본인인증 완료 여부
        /// </summary>
        public static void IsCertificatedDevice(MILATRAResultCallback<bool> callback)
        {
            // Same pattern as IsRegisteredDeviceSecurity; only the request path differs.
            BrokerManager.RequestAsync("Tube://Protection.isCertificatedDevice",
                () => new Dictionary<string, object>(), (Core.RawResult.ResponseBody apiResult) =>
                {
                    MILATRAResult<bool> result = new MILATRAResult<bool>(apiResult);
                    if (result.IsSuccess)
                    {
                        result.Content = Convert.ToBoolean(apiResult.ResultValue);
                    }

                    callback?.Invoke(result);
                });
        }

        /// <summary>
        /// 보호 기기 등록 요청
        /// </summary>
        public static void ShowDeviceRegistrationView(MILATRAResultCallback callback)
        {
            // Reads no payload, so the caller learns only success or failure through the
            // non-generic MILATRAResult.
            BrokerManager.RequestAsync("Tube://Protection.showDeviceRegistrationView",
                () => new Dictionary<string, object>(), (Core.RawResult.ResponseBody apiResult) =>
                {
                    MILATRAResult result = new MILATRAResult(apiResult);
                    callback?.Invoke(result);
                });
        }

        /// <summary>
        /// 2차 비밀번호 등록 여부
        /// </summary>
        public static void IsRegistered2ndPassword(MILATRAResultCallback<bool> callback)
        {
            BrokerManager.RequestAsync("Tube://Protection.isRegistered2ndPassword",
                () => new Dictionary<string, object>(), (Core.RawResult.ResponseBody apiResult) =>
                {
                    MILATRAResult<bool> result = new MILATRAResult<bool>(apiResult);
                    if (result.IsSuccess)
                    {
                        result.Content = Convert.ToBoolean(apiResult.ResultValue);
                    }

                    callback?.Invoke(result);
                });
        }

        /// <summary>
        /// Option key read by Register2ndPassword and IsAllowedAccess. A null or empty value
        /// selects the SecurityUIManager path, and any other value selects the direct broker
        /// request.
        /// </summary>
        static readonly string offEngineUIKey = "offEngineUI";

        /// <summary>
        /// 등록/변경 요청
        /// </summary>
        public static void Register2ndPassword(MILATRAResultCallback callback)
        {
            // 앱 개발자가 완전히 engine의 ui를 사용하지 않을 경우 engine 앱 혹은 forwarding 앱을 사용하도록 호출해준다.
            if (string.IsNullOrEmpty(MILATRAApplication.OptionValue(offEngineUIKey))) 
            {
                // The callback is handed to SecurityUIManager before the request starts, so it is
                // already set when that request runs. Nothing is invoked here directly.
                SecurityUIManager.Instance.Register2ndPasswordCallback = callback;
                SecurityUIManager.Instance.RequestRegister2ndPassword();
            }
            else
            {
                // Broker path, taken when the option has a value. The result is passed on
                // unchanged as a non-generic MILATRAResult.
                BrokerManager.RequestAsync("Tube://Protection.register2ndPassword",
                    () => new Dictionary<string, object>(), (Core.RawResult.ResponseBody apiResult) =>
                    {
                        MILATRAResult result = new MILATRAResult(apiResult);
                        callback?.Invoke(result);
                    });
            }
        }

        /// <summary>
        /// 정상플레이 요청
        /// </summary>
        public static void IsAllowedAccess(MILATRAResultCallback<string> callback)
        {
            // 앱 개발자가 완전히 engine의 ui를 사용하지 않을 경우 engine 앱 혹은 forwarding 앱을 사용하도록 호출해준다.
            if (string.IsNullOrEmpty(MILATRAApplication.OptionValue(offEngineUIKey)))
            {
                // As in Register2ndPassword, the callback is set on SecurityUIManager before the
                // request starts.
                SecurityUIManager.Instance.IsAllowedAccessCallback = callback;
                SecurityUIManager.Instance.RequestIsAllowedAccess();
            }
            else
            {
                BrokerManager.RequestAsync("Tube://Protection.isAllowedAccess",
                        () => new Dictionary<string, object>(), (Core.RawResult.ResponseBody apiResult) =>
                        {
                            MILATRAResult<string> result = new MILATRAResult<string>(apiResult);
                            if (result.IsSuccess)
                            {
                                // Convert.ToString gives an empty string for a null ResultValue,
                                // so a success with no value yields "" rather than null.
                                result.Content = Convert.ToString(apiResult.ResultValue);
                            }

                            callback?.Invoke(result);
                        });
            }
        }
    }
}
