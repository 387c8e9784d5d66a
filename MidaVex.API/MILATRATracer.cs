/*
 * Reports a gameplay job and its actions to the native tracing layer through synchronous
 * BrokerManager.RequestSync calls. MakeJob returns the jobId that StartAction, FinishAction and
 * FinishJob take, so a job is opened first, its actions are started and finished, and the job is
 * closed last. Every call runs SdkGameObject.Initialize before its request, and every exception is
 * swallowed, so tracing never throws into game code. Failures show only as -1 from MakeJob or as
 * an empty string from the two id properties.
 */
using System;
using System.Collections.Generic;
using MidaVex.Core;
using static MidaVex.Core.RawResult;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;


namespace MidaVex.API
{
    public sealed class MILATRATracer
    {
        /*
        * name 을 생성자로 해당 이벤트를 구분하고 extras 에 추가 하고 싶은 내용을 넣으면 jobId 로 반환 합니다.
        */
        public static int MakeJob(string name, Dictionary<string, object> extras)
        {
            // This 0 is never returned as is: Convert.ToInt32 overwrites it, or the catch sets -1.
            int ret = 0;
            try
            {
                SdkGameObject.Initialize();
                ResponseBody apiResult = BrokerManager.RequestSync("Tube://Tracer.makeJob",
                                            ()=>
                                            {
                                                return new Dictionary<string, object>
                                                {
                                                    { "name", name },
                                                    { "extras", extras }
                                                };
                                            }); 
                object resultValue = apiResult.ResultValue;
                // Convert.ToInt32 maps a null ResultValue to 0 and converts other numeric types. A
                // non-numeric string or a value past the int range throws and ends up as -1, while
                // a reply of 42L gives jobId 42.
                ret = Convert.ToInt32(resultValue);
            }
            catch (Exception)
            {
                // Any exception from Initialize, the request or the conversion lands here.
                ret = -1;
            }

            return ret;            
        }
        
        /*
        * jobId 의 Action을 시작합니다.
        */
        public static void StartAction(int jobId, string action)
        {
            // Expects a jobId from MakeJob and an action name that is later passed to FinishAction
            // with the same jobId.
            try
            {
                // Initialize runs before every request. The reply is discarded and any exception
                // is dropped, so a bad jobId goes unnoticed here.
                SdkGameObject.Initialize();
                BrokerManager.RequestSync("Tube://Tracer.startAction",
                                            ()=>
                                            {
                                                return new Dictionary<string, object>
                                                {
                                                    { "jobId", jobId },
                                                    { "action",action }
                                                };
                                            });
            }
            catch (Exception)
            {
            }
        }
        
        /*
        * jobId 의 Action을 종료합니다.
        */ 
        public static void FinishAction(int jobId, string action, int resultCode, string description, Dictionary<string, object> extras)
        {
            try
            {
                SdkGameObject.Initialize();
                // resultCode, description and extras are passed through untouched; a null
                // description or null extras is placed in the dictionary as null.
                BrokerManager.RequestSync("Tube://Tracer.finishAction",
                                            ()=>
                                            {
                                                return new Dictionary<string, object>
                                                {
                                                    { "jobId", jobId },
                                                    { "action", action },
                                                    { "resultCode", resultCode },
                                                    { "description", description},
                                                    { "extras", extras }
                                                };
                                            });
            }
            catch (Exception)
            {
            }
        }
        
        /*
        * jobId 를 생성자로 하여 Job을 종료합니다.
        */ 
        public static void FinishJob(int jobId, int resultCode, string description, Dictionary<string, object> extras)
        {
            try
            {
                SdkGameObject.Initialize();
                // Ends the job identified by jobId, so it comes after that job's actions are
                // finished.
                BrokerManager.RequestSync("Tube://Tracer.finishJob",
                                            ()=>
                                            {
                                                return new Dictionary<string, object>
                                                {
                                                    { "jobId", jobId },
                                                    { "resultCode", resultCode },
                                                    { "description", description},
                                                    { "extras", extras }
                                                };
                                            });
            }
            catch (Exception)
            {
            }
        }
        /*
        * 단말의 고유 ID를 반환 합니다.
        */
        public static string TraceDeviceId
        {
            get
            {                
                try
                {
                    SdkGameObject.Initialize();
                    // Convert.ToString turns a null ResultValue into an empty string, so an empty
                    // result can mean either that no id was returned or that the call failed.
                    ResponseBody apiResult = BrokerManager.RequestSync("Tube://Tracer.traceDeviceId",
                                                ()=>
                                                {
                                                    return new Dictionary<string, object>{};
                                                });
                    object resultValue = apiResult.ResultValue;
                    return Convert.ToString(resultValue);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /*
        * 사용자의 고유 ID를 반환.
        */
        public static string TraceUserId
        {
            get
            {                
                try
                {
                    SdkGameObject.Initialize();
                    // Same shape as TraceDeviceId but on the user id route, with the same
                    // empty-string fallback on any exception.
                    ResponseBody apiResult = BrokerManager.RequestSync("Tube://Tracer.traceUserId",
                                                ()=>
                                                {
                                                    return new Dictionary<string, object>{};
                                                });
                    object resultValue = apiResult.ResultValue;
                    return Convert.ToString(resultValue);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }
    }
}
