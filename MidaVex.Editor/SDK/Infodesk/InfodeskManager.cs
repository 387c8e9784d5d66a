/*
 * Fetches the infodesk payload from the server, passes it to SdkManager, and then acts on it. It
 * schedules periodic refreshes, starts or cancels online alarms, logs notices and update or
 * service-close messages, and quits editor play when a result carries AppTerminate. The handlers
 * read SdkManager.Instance.Infodesk, so a successful LoadInfodeskAsync, which hands the data to
 * OnInfodesk, comes before HandleInfodesk. UpdateRefreshSetting sets refreshInterval and starts a
 * Timer whose callback repeats the load-then-handle pair with isRefresh true. The dates on which
 * notices and update prompts were shown are kept in preferences under "Infodesk", and custom
 * options are cached on SdkManager and reloaded when older than five minutes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

using MidaVex.Core;

using MidaVex.Editor.Core;
using MidaVex.Editor.Core.Util;

using MidaVex.Editor.Core.Unity.Util;


namespace MidaVex.Editor.SDK.Infodesk
{
    internal class InfodeskManager : LazySingleton<InfodeskManager>
    {
        private static readonly string TAG = typeof(InfodeskManager).Name;
        private static readonly string prefName = "Infodesk";

        /// <summary>
        /// Static lock guarding the dispose-and-create sequence in StartInfodeskTimer and
        /// StopInfodeskTimer, so the caller's thread and the timer's thread cannot swap the timer
        /// in between; Monitor locks are reentrant, so Start can call Stop while holding it.
        /// </summary>
        private static readonly object _lock = new object();
        private Timer infodeskTimer;
        /// <summary>
        /// Refresh period in milliseconds, used as both the due time and the period of the timer.
        /// It stays 0 until UpdateRefreshSetting sets it, and a Timer created with 0 and 0 fires
        /// once immediately and does not repeat.
        /// </summary>
        private long refreshInterval = 0;


        /// <summary>
        /// Placeholder tokens substituted in maintenance notice messages; the presence check
        /// lowercases the message, but the replacement matches the tokens exactly as written here.
        /// </summary>
        private static readonly string keyRemainTotalMinute = "${remain_total_minute}";
        private static readonly string keyRemainTotalHour = "${remain_total_hour}";

        public void StartInfodeskTimer()
        {
            lock (_lock)
            {
                // Restarting replaces any running timer, so at most one refresh timer exists
                // through these two methods.
                if (infodeskTimer != null)
                {
                    StopInfodeskTimer();
                }
                // The first tick comes one full interval after start, not immediately, unless
                // refreshInterval is still 0.
                infodeskTimer = new Timer(ExecuteTask, null, refreshInterval, refreshInterval);
            }
        }

        /// <summary>
        /// Timer callback, declared async void because TimerCallback returns void. Each tick
        /// reloads with isRefresh true, which skips the retry wait and the wait-count bookkeeping,
        /// and it handles the data only when the load succeeded. Failures are only logged, and the
        /// timer keeps running.
        /// </summary>
        private async void ExecuteTask(object state)
        {
            SdkResult<InfodeskData> infodeskResult = await LoadInfodeskAsync(true);
            if (!infodeskResult.IsSuccess)
            {
                GameLog.Error(TAG, $"ExecuteTask - Failed to load Infodesk : {infodeskResult}");
                return;
            }

            // Handling can itself stop the timer through UpdateRefreshSetting or quit editor play
            // when a terminate notice is shown.
            SdkResult<Nothing> handleResult = HandleInfodesk(true);
            if (!handleResult.IsSuccess)
            {
                GameLog.Error(TAG, $"ExecuteTask - Failed to handle Infodesk : {handleResult}");
                return;
            }
        }

        public void StopInfodeskTimer()
        {
            lock (_lock)
            {
                if (infodeskTimer != null)
                {
                    infodeskTimer.Dispose();
                    infodeskTimer = null;
                }
            }
        }


        /** 
         * Load Infodesk API.
         * @param isRefresh the infodesk refreshing flag.
         */
        public async Task<SdkResult<InfodeskData>> LoadInfodeskAsync(bool isRefresh)
        {
            // Only the first, non-refresh load waits out SdkManager's retry delay; periodic
            // refreshes call the server at once.
            if (!isRefresh)
            {
                await SdkManager.Instance.RetryWaitingAsync();
            }
            // request to server to get app info
            SdkResult<InfodeskData> infodeskResult = await InfodeskService.LoadInfodeskByHttpAsync();
            // On success the wait time is reset and the new data replaces what the handlers will
            // read through SdkManager.Instance.Infodesk.
            if (infodeskResult.IsSuccess)
            {
                SdkManager.Instance.ResetWaitTime();
                InfodeskData infodesk = infodeskResult.Content;
                SdkManager.Instance.OnInfodesk(infodesk);
                return infodeskResult;
            }

            // if it's not refresh, handle wait-time
            if (!isRefresh && infodeskResult.IsNeedToWaitError())
            {
                // Only an initial load that fails with a need-to-wait error raises the wait count,
                // lengthening the delay before the next retry; every failure is returned to the
                // caller unchanged.
                SdkManager.Instance.IncreaseWaitCount();
            }

            return infodeskResult;
        }

        /** 
         * Handle server response.
         * @param isRefresh the infodesk refreshing flag.
         */
        public SdkResult<Nothing> HandleInfodesk(bool isRefresh)
        {
            // Handle Infodesk API
            UpdateRefreshSetting();

            // show alarms without blocking sdk process
            ShowAlarms();

            // check the need to show notices
            if (isRefresh)
            {
                // On refresh the notice result is returned directly, so CheckUpdate runs only on
                // the initial path.
                SdkResult<Nothing> noticeResult = ShowNoticesOnRefresh();
                if (noticeResult.Code == ResultCode.AppTerminate)
                {
                    EditorUtil.QuitEditorPlay();
                }
                return noticeResult;
            }
            else
            {
                // On the initial path a failed or terminating notice stops processing before the
                // update check; success falls through to CheckUpdate.
                SdkResult<Nothing>  noticeResult = ShowNotices();
                if (!noticeResult.IsSuccess)
                {
                    if (noticeResult.Code == ResultCode.AppTerminate)
                    {
                        EditorUtil.QuitEditorPlay();
                    }
                    return noticeResult;
                }
            }

            // check to update app
            SdkResult<Nothing> checkResult = CheckUpdate();
            if (!checkResult.IsSuccess)
            {
                // Whether from notices or CheckUpdate, an AppTerminate code quits editor play
                // here, and the code is still returned so the caller can stop too.
                if (checkResult.Code == ResultCode.AppTerminate)
                {
                    EditorUtil.QuitEditorPlay();
                }
                return checkResult;
            }

            return SdkResult<Nothing>.MakeSuccessResult();
        }


        /** Check whether to need update or not */
        private SdkResult<Nothing> CheckUpdate()
        {
            // A closed service takes precedence: when the status is Close, the update status is
            // never examined.
            InfodeskData infodesk = SdkManager.Instance.Infodesk;

            InfodeskData.InfodeskAppServiceStatus appServiceStatus = infodesk.AppServiceStatus;
            switch (appServiceStatus)
            {
                case InfodeskData.InfodeskAppServiceStatus.Close:
                    return ShowServiceClose();

                default:
                    break;
            }

            InfodeskData.InfodeskAppUpdateStatus appUpdateStatus = infodesk.AppUpdateStatus;

            switch (appUpdateStatus)
            {
                case InfodeskData.InfodeskAppUpdateStatus.UpdateRecommended:
                    return ShowShowUpdateRecommend();

                case InfodeskData.InfodeskAppUpdateStatus.UpdateRequired:
                    return ShowShowUpdateRequired();

                default:
                    break;
            }

            return SdkResult<Nothing>.MakeSuccessResult();
        }


        private SdkResult<Nothing> ShowShowUpdateRecommend()
        {
            InfodeskData infodesk = SdkManager.Instance.Infodesk;
            string marketUrl = infodesk.MarketUrl;

            // The date is stored as an eight-digit yyyyMMdd string, so two dates compare equal
            // only on the same calendar day.
            string today = DateTime.Today.ToString("yyyyMMdd");

            // Keyed by AppId, so the recommendation is logged at most once per day per app, and it
            // never blocks because the result is always success.
            string key = SdkManager.Instance.Configuration.AppId + "_UpdateRecommend";
            string lastShowNoticeDate = PreferenceUtil.GetString(prefName, key, string.Empty);

            if (!string.IsNullOrEmpty(lastShowNoticeDate))
            {
                if (string.Equals(today, lastShowNoticeDate, StringComparison.OrdinalIgnoreCase))
                {
                    GameLog.Information(TAG, $"ShowShowUpdateRecommend : already show today");
                    return SdkResult<Nothing>.MakeSuccessResult();
                }
            }

            // The date is saved before the message is logged, marking the prompt as shown for
            // today.
            PreferenceUtil.SetString(prefName, key, today);

            GameLog.Information(TAG, $"ShowShowUpdateRecommend - {Resources.tube_sdk_app_update_recommended} : {marketUrl}");

            return SdkResult<Nothing>.MakeSuccessResult();
        }


        private SdkResult<Nothing> ShowShowUpdateRequired()
        {
            InfodeskData infodesk = SdkManager.Instance.Infodesk;
            string marketUrl = infodesk.MarketUrl;

            // A required update is only logged; the AppTerminate result makes HandleInfodesk quit
            // editor play.
            GameLog.Information(TAG, $"ShowShowUpdateRequired - {Resources.tube_sdk_app_update_required} : {marketUrl}");

            // Terminate App
            // terminate sdk process
            return new SdkResult<Nothing>(ResultCode.AppTerminate, "");
        }

        private SdkResult<Nothing> ShowServiceClose()
        {
            // Service close is treated the same way as a required update: logged, then
            // AppTerminate is returned for the caller to act on.
            GameLog.Information(TAG, $"ShowShowUpdateRequired - {Resources.tube_sdk_app_service_status_close}");

            // Terminate App
            // terminate sdk process
            return new SdkResult<Nothing>(ResultCode.AppTerminate, "");
        }

        private SdkResult<Nothing>  ShowNotice(InfodeskData.Notice notice)
        {
            GameLog.Verbose(TAG, $"ShowNoticeAsync - {notice}");

            string today = DateTime.Today.ToString("yyyyMMdd");

            // The preference key combines the notice's AppId and NoticeId, so each notice keeps
            // its own last-shown date.
            string key = notice.AppId + "_" + notice.NoticeId;
            string lastShowNoticeDate = PreferenceUtil.GetString(prefName, key, string.Empty);

            if (!string.IsNullOrEmpty(lastShowNoticeDate))
            {
                // With no stored date the notice is always shown. With a stored date, Once
                // suppresses it for good, Daily suppresses it only when the stored date is today,
                // and Always or an unknown rule shows it again.
                switch (notice.DisplayRule)
                {
                    case InfodeskData.Notice.NoticeDisplayRule.Once:
                        GameLog.Verbose(TAG, $"ShowNoticeAsync: already show");
                        return SdkResult<Nothing>.MakeSuccessResult();

                    case InfodeskData.Notice.NoticeDisplayRule.Daily:
                        if (string.Equals(today, lastShowNoticeDate, StringComparison.OrdinalIgnoreCase))
                        {
                            GameLog.Verbose(TAG, $"ShowNoticeAsync: already show today");
                            return SdkResult<Nothing>.MakeSuccessResult();
                        }
                        break;

                    case InfodeskData.Notice.NoticeDisplayRule.Always:
                    default:
                        break;
                }
            }

            string message = notice.Msg;
            // Only maintenance notices get the remaining-time substitution, based on PeriodEndTime
            // and the current time in milliseconds.
            if (notice.NoticeType == InfodeskData.Notice.Type.Maintenance)
            {
                if (message.ToLower().Contains(keyRemainTotalMinute))
                {
                    var endTime = notice.PeriodEndTime;
                    var currentTime = TimeUtil.CurrentTimeMillis();
                    var remainTotalSecond = (endTime - currentTime) / 1000;
                    var remainTotalMinute = remainTotalSecond / 60;
                    // Adds one minute to the truncated count, so 5,430,000 ms left gives 5430 s,
                    // then 90 min, then 91; exactly 3,600,000 ms also gives 61.
                    remainTotalMinute += 1; // round up

                    if (message.ToLower().Contains(keyRemainTotalHour))
                    {
                        // With both tokens present, 91 minutes splits into minute 91 % 60 = 31 and
                        // hours (91 - 31) / 60 = 1, rendered "31" and "01" by the two-digit
                        // format.
                        var minute = (int)(remainTotalMinute % 60);
                        var strMinute = String.Format("{0:00}", minute);
                        var hourTotal = (remainTotalMinute - minute) / 60;
                        var strHourTotal = String.Format("{0:00}", hourTotal);

                        message = message.Replace(keyRemainTotalMinute, strMinute).Replace(keyRemainTotalHour, strHourTotal);
                    }
                    else
                    {
                        // With only the minute token, the whole count is inserted unpadded, for
                        // example "91".
                        message = message.Replace(keyRemainTotalMinute, Convert.ToString(remainTotalMinute));
                    }
                }
            }

            // Showing a notice means writing it to the log together with its link; the preference
            // update below then records today as its last-shown date.
            GameLog.Information(TAG, $" notice - {message} : {notice.Link}");

            // save prefernece
            PreferenceUtil.SetString(prefName, key, today);

            // result
            // going to terminate on close
            if (notice.ActionOnClose == InfodeskData.Notice.NoticeActionOnClose.Terminate)
                return new SdkResult<Nothing>(ResultCode.AppTerminate, string.Empty);

            // A notice whose close action is Terminate returns AppTerminate so that HandleInfodesk
            // quits editor play.
            return SdkResult<Nothing>.MakeSuccessResult();
        }

        private SdkResult<Nothing>  ShowNotices()
        {
            InfodeskData infodesk = SdkManager.Instance.Infodesk;
            List<InfodeskData.Notice> notices = infodesk.Notices;

            GameLog.Verbose(TAG, $"ShowNoticesAsync - {notices.Count}");

            // At most one notice is shown per call: the loop returns with the first notice that
            // passes the feature checks.
            foreach (InfodeskData.Notice notice in notices)
            {
                if (notice.ActionOnClose == InfodeskData.Notice.NoticeActionOnClose.Terminate)
                {
                    if (!infodesk.IsSupportedFeature(InfodeskData.Feature.Maintenance))
                    {
                        // A terminating notice without Maintenance support ends the whole check
                        // with ServiceUnavailable, which HandleInfodesk returns without quitting.
                        return new SdkResult<Nothing>(ResultCode.ServiceUnavailable, string.Empty);
                    }
                }
                else
                {
                    // Non-terminating notices are skipped when UrgentNotice is not supported,
                    // letting the loop reach later notices.
                    if (!infodesk.IsSupportedFeature(InfodeskData.Feature.UrgentNotice))
                        continue;
                }

                // 일반 공지 및 긴급 공지
                SdkResult<Nothing> showNoticeResult = ShowNotice(notice);
                return showNoticeResult;
            }
            return SdkResult<Nothing>.MakeSuccessResult();
        }

        private SdkResult<Nothing> ShowNoticesOnRefresh()
        {
            InfodeskData infodesk = SdkManager.Instance.Infodesk;
            List<InfodeskData.Notice> notices = infodesk.Notices;

            GameLog.Verbose(TAG, $"ShowNoticesOnRefreshAsync - {notices.Count}");

            // On refresh only terminating notices are acted on; other notices fall through the
            // loop untouched.
            foreach (InfodeskData.Notice notice in notices)
            {
                if (notice.ActionOnClose == InfodeskData.Notice.NoticeActionOnClose.Terminate)
                {
                    if (!infodesk.IsSupportedFeature(InfodeskData.Feature.Maintenance))
                    {
                        return new SdkResult<Nothing>(ResultCode.ServiceUnavailable, string.Empty);
                    }

                    long currentTime = TimeUtil.CurrentTimeMillis();
                    // Milliseconds elapsed since the maintenance period began; for example, a
                    // period that began two minutes ago gives 120000, which is below 300000.
                    long beforeTime = currentTime - notice.PeriodBeginTime;

                    // Prevent the refresh immediately to allow the popup terminated near current time in 5 min
                    if (beforeTime < 300000 /*5min*/)
                    {
                        GameLog.Verbose(TAG, "ShowNoticesOnRefreshAsync - Pass the terminate notice, before 5min.");
                        return SdkResult<Nothing>.MakeSuccessResult();
                    }

                    // Non-whitelisted clients schedule the editor to quit with an argument of 10
                    // before the notice is shown; whitelisted clients go straight to the notice.
                    if (!infodesk.IsWhitelist)
                    {
                        // wait for 10 sec for closing game sdk.
                        EditorUtil.QuitEditorPlay(10);
                    }
                    
                    // The notice's close action is Terminate here, so ShowNotice returns
                    // AppTerminate unless its display rule suppresses it; in that case
                    // HandleInfodesk also quits editor play.
                    SdkResult<Nothing>  showNoticeResult = ShowNotice(notice);
                    return showNoticeResult;
                }
                
                // In login state, the comming new urgent-notice is hanlded in the Lib.
            }
            return SdkResult<Nothing>.MakeSuccessResult();
        }



        private void ShowAlarms()
        {
            List<InfodeskData.InfodeskAlarm> alarms = SdkManager.Instance.Infodesk.InfodeskAlarms;
            foreach (InfodeskData.InfodeskAlarm alarm in alarms)
            {
                string notificationId = alarm.NotificationId;

                // A cancel state, matched without regard to case, stops the online alarm timer for
                // that notification id and skips the rest.
                bool isCancel = string.Equals(alarm.ExposeState, "cancel", StringComparison.OrdinalIgnoreCase);
                if (isCancel)
                {
                    OnlineAlarmManager.Instance.StopOnlineAlarmTimer(notificationId);
                    continue;
                }

                long exposeStartTime = alarm.ExposeStartTime;
                long exposeEndTime = alarm.ExposeEndTime;
                long currentTime = TimeUtil.CurrentTimeMillis();
                // Time left until the alarm's exposure ends, in the same units as the timestamps
                // from TimeUtil.CurrentTimeMillis.
                long exposeTotalSecond = exposeEndTime - currentTime;


                long exposePeriod = alarm.ExposePeriod;
                string message = alarm.Message;

                // An alarm timer starts only while the time left exceeds one exposure period;
                // otherwise the alarm is neither started nor stopped.
                if (exposeTotalSecond > exposePeriod)
                {
                    // alarm should be closed when game sdk closed at editor play.
                    OnlineAlarmManager.Instance.StartOnlineAlarmTimer(notificationId, message, exposePeriod, exposeStartTime, exposeEndTime);
                }
            }

        }


        /// <summary>
        /// Applies the server's refresh setting. When auto-refresh is stopped the timer is
        /// disposed; otherwise the interval in minutes becomes milliseconds, and a timer is started
        /// only if none exists, so a changed interval does not reschedule a timer that is already
        /// running.
        /// </summary>
        public void UpdateRefreshSetting()
        {
            // clear running task
            if (SdkManager.Instance.Infodesk.StopAutoRefreshInfodesk)
            {
                StopInfodeskTimer();
            }
            else 
            {
                int RefreshInfodeskIntervalMin = (int)SdkManager.Instance.Infodesk.RefreshInfodeskIntervalMin;

                // For example, 10 minutes becomes 10 * 60 * 1000 = 600000 ms.
                refreshInterval = RefreshInfodeskIntervalMin * 60 * 1000;
                if (infodeskTimer == null)
                    StartInfodeskTimer();
            }
        }

        public async Task<SdkResult<AppGroupData>>  LoadAppInfoListAsnyc()
        {
            // Without a configuration, nothing is requested and InvalidParameter is returned.
            if (SdkManager.Instance.Configuration == null)
            {
                return new SdkResult<AppGroupData>(ResultCode.InvalidParameter, string.Empty);
            }

            // Selects the first configured app; First throws if Apps is empty, and the exception
            // is not caught here.
            SdkManager.Instance.Configuration.SelectedAppId = SdkManager.Instance.Configuration.Apps.First().Key;
            // The geo country lookup must succeed before anything else happens; any failure is
            // reported as NetworkFailure.
            SdkResult<string>  networkrResult = await LocaleManager.Instance.RequestGeoCountryCodeAsync();
            if (!networkrResult.IsSuccess)
                return new SdkResult<AppGroupData>(ResultCode.NetworkFailure, "Network Failure");

            // Sets the country code before the app-group request, which sends LocaleManager's
            // CountryCode as a parameter.
            await LocaleManager.Instance.SetCountryCodeAsync();

            SdkResult<AppGroupData>  loadAppInfoResult = await InfodeskService.LoadAppInfoListByHttpAsnyc();
            return loadAppInfoResult;
        }


        public bool IsSupportedFeature(InfodeskData.Feature feature)
        {
            InfodeskData infodesk = SdkManager.Instance.Infodesk;
            // Reads the stored infodesk data directly, so a successful infodesk load has to come
            // first.
            return infodesk.IsSupportedFeature(feature);
        }

        public async Task<SdkResult<string>>  GetCustomOptionValue(string key)
        {
            // Uses the options cached on SdkManager when present and loads them from the server
            // only when absent or stale.
            CustomOptionData customOption = SdkManager.Instance.CustomOption;

            try
            {
                if (customOption == null)
                {
                    SdkResult < CustomOptionData>  result = await InfodeskService.LoadCustomOptiopnByHttpAsnyc();
                    if (!result.IsSuccess)
                    {
                        // A failed load keeps the HTTP result's code and message, converted to a
                        // string result.
                        return result.ConvertType<string>();
                    }
                    customOption = result.Content;
                }

                // in 5 min
                if (customOption.UpdateTime + 300000 < TimeUtil.CurrentTimeMillis())
                {
                    SdkResult < CustomOptionData>  result = await InfodeskService.LoadCustomOptiopnByHttpAsnyc();
                    if (!result.IsSuccess)
                    {
                        return result.ConvertType<string>();
                    }
                    customOption = result.Content;
                }

                return SdkResult<string>.MakeSuccessResult(customOption.GetValue(key));
            }
            catch (Exception e)
            {
                GameLog.Exception(e);
                // Any exception becomes ClientException carrying the exception text.
                return new SdkResult<string>(ResultCode.ClientException, e.ToString());
            }
            finally
            {
                // Runs on every exit, including failures, storing whatever customOption holds at
                // that point back on SdkManager as the cache.
                SdkManager.Instance.CustomOption = customOption;
            }
        }

    }
}
