/*
 * Shows an age-gate popup on Unity's main thread, where the player picks a birth date with up and
 * down buttons and the code reports whether that date meets a minimum age. ShowCoppaPopup builds
 * the popup from a Resources prefab, wires its buttons to the nested KGCoppaUI component and
 * installs a callback. KGCoppaUI holds the chosen month, day and year, keeps them a valid calendar
 * date and stops the up buttons at today's date. On confirm, the age check goes to the caller as
 * an NZResult, and an under-age answer also opens a message box whose button stops the editor.
 * InitDate must run after the Text fields are assigned, since it writes to them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Midavex.Impl.Unity;
using Midavex.Base;
using Midavex.Base.Unity;

namespace Midavex.Impl.Unity
{
    public sealed class KGCoppa
    {
        /// <summary>
        /// Returns at once; the popup is built later on the main thread, and callback fires only
        /// when the player confirms, receiving success or UnderAgePlayer.
        /// </summary>
        public static void ShowCoppaPopup( int limitAge, Action<NZResult> callback )
        {
            // Unity objects are created and changed only on the main thread, so all UI
            // construction is queued there.
            KGAsyncManager.instance.QueueOnMainThread( () =>
            {
                // The prefab must be loadable from Resources as KGCoppaUI and contain a child
                // named Layer holding the named Text and Button children used below.
                GameObject GamePrefab = Resources.Load<GameObject>( "KGCoppaUI" );
                GamePrefab = GameObject.Instantiate( GamePrefab ) as GameObject;
                KGCoppaUI ui = GamePrefab.transform.gameObject.AddComponent<KGCoppaUI>();
                // Every control is looked up by name under this child, so renaming an object in
                // the prefab breaks the lookup.
                Transform corner = ui.transform.Find( "Layer" );

                Text textAgeLimit = corner.Find( "Contents_sub" ).GetComponent<Text>();
                textAgeLimit.text = "This game is suitable for ages " + limitAge + " and up.";


                // Only the up buttons are kept in fields, because the component toggles their
                // interactable state to cap the date at today; the down buttons are just wired to
                // their handlers.
                ui.month = corner.Find( "Month" ).GetComponent<Text>();
                ui.monthUpButton = corner.Find( "UpMonth" ).GetComponent<Button>();
                ui.monthUpButton.onClick.AddListener( ui.OnUpMonth );
                corner.Find( "DownMonth" ).GetComponent<Button>().onClick.AddListener( ui.OnDownMonth );
                ui.day = corner.Find( "Day" ).GetComponent<Text>();
                ui.dayUpButton = corner.Find( "UpDay" ).GetComponent<Button>();
                ui.dayUpButton.onClick.AddListener( ui.OnUpDay );
                corner.Find( "DownDay" ).GetComponent<Button>().onClick.AddListener( ui.OnDownDay );
                ui.year = corner.Find( "Year" ).GetComponent<Text>();
                ui.yearUpButton = corner.Find( "UpYear" ).GetComponent<Button>();
                ui.yearUpButton.onClick.AddListener( ui.OnUpYear );
                corner.Find( "DownYear" ).GetComponent<Button>().onClick.AddListener( ui.OnDownYear );
                corner.Find( "ConfirmButton" ).GetComponent<Button>().onClick.AddListener( ui.OnConfirm );

                ui.InitDate( limitAge );
                // Wraps the component's boolean result: a false result first shows the age
                // message, whose button calls StopUnityEditor, and then the caller's callback, if
                // any, receives the outcome.
                ui.callback = ( ui2, isUp ) =>
                {
                    if ( !isUp )
                    {
                        KGCommonUI.ShowMessageBoxWithOneButton( "This game is suitable for ages " + limitAge + " and up.", "Confirm", Obnenix.UI.KGMessageBoxSize.SMALL, () =>
                        {
                            KGCommonUI.StopUnityEditor();
                        } );
                    }

                    if ( callback != null )
                        callback( isUp ? NZResult.Success( "" ) : new NZResult( NZResult.NZResultCode.UnderAgePlayer ) );
                };

            } );
        }

        /// <summary>
        /// Date picker state; monthValue is 1-based and indexes monthName after subtracting one,
        /// and the max fields hold today's date as the upper limit for the up buttons.
        /// </summary>
        public class KGCoppaUI : MonoBehaviour
        {
            public Action<KGCoppaUI, bool> callback;
            public Text month;
            public Text day;
            public Text year;
            public Button monthUpButton;
            public Button dayUpButton;
            public Button yearUpButton;

            string[] monthName = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
            public int monthValue = 1;
            public int dayValue = 1;
            public int yearValue = 1;
            int maxMonth = 1;
            int maxDay = 1;
            int maxYear = 1;
            /// <summary>
            /// Replaced by the limit passed to InitDate before the popup can be confirmed.
            /// </summary>
            public int limitAge = 13;

            public void InitDate( int limit )
            {
                // The rebuilt DateTime has an unspecified kind, which ToLocalTime treats as UTC,
                // so this yields the current local date.
                DateTime dateTime = DateTime.UtcNow;
                long ticks = dateTime.Ticks;
                dateTime = new DateTime(ticks).ToLocalTime();
                maxMonth = dateTime.Month;
                maxDay = dateTime.Day;
                maxYear = dateTime.Year;

                monthValue = dateTime.Month;
                dayValue = dateTime.Day;
                // Starts twenty years back on today's month and day; for example, on 15 Mar 2024
                // the picker shows Mar 15 2004, while the caps are 3, 15 and 2024.
                yearValue = dateTime.Year - 20;

                month.text = monthName[monthValue - 1];
                day.text = dayValue.ToString();
                year.text = yearValue.ToString();

                limitAge = limit;
            }

            private void TextSetting()
            {
                month.text = monthName[monthValue - 1];
                day.text = dayValue.ToString();
                year.text = yearValue.ToString();
            }

            /// <summary>
            /// Wraps an out-of-range month into the neighbouring year: 13 becomes January of the
            /// next year and 0 becomes December of the previous year. With calculate set, the day
            /// is then clamped to the new month's length, so Jan 31 moved up becomes Feb 28 or 29.
            /// </summary>
            private void SetMonth( bool calculate )
            {
                if ( monthValue > 12 )
                {
                    monthValue = 1;
                    yearValue++;
                }
                if ( monthValue < 1 )
                {
                    monthValue = 12;
                    yearValue--;
                }
                if ( calculate )
                    SetDay( false );
            }

            /// <summary>
            /// With calculate false, the day is first clamped to the month length, and the method
            /// returns if it was clamped. Otherwise an underflow moves to the last day of the
            /// previous month, and an overflow rolls to day 1 of the next month, both passing
            /// through SetMonth for the year wrap.
            /// </summary>
            private void SetDay( bool calculate )
            {
                bool goMonth;
                if ( !calculate )
                {
                    // This local shadows the maxDay field, which holds today's day rather than the
                    // month length.
                    int maxDay = GetMaxDay();
                    if ( dayValue > maxDay )
                    {
                        dayValue = maxDay;
                        return;
                    }
                }

                if ( dayValue < 1 )
                {
                    monthValue--;
                    SetMonth( false );
                    dayValue = GetMaxDay();
                    TextSetting();
                }
                else if ( dayValue < 29 )
                {
                    TextSetting();
                }
                else
                {
                    // Days 29 to 31 need the month length: in a non-leap February, 29 already
                    // overflows, so Feb 29 2023 rolls to Mar 1 2023.
                    goMonth = false;
                    if ( monthValue == 2 )
                    {
                        if ( yearValue % 4 != 0 )
                            goMonth = true;
                        else
                        {
                            if ( yearValue % 100 == 0 && yearValue % 400 != 0 )
                                goMonth = true;
                            else
                            {
                                if ( dayValue > 29 )
                                    goMonth = true;
                            }
                        }
                    }
                    else if ( monthValue == 1 || monthValue == 3 || monthValue == 5 || monthValue == 7 || monthValue == 8 || monthValue == 10 || monthValue == 12 )
                    {
                        if ( dayValue > 31 ) goMonth = true;
                    }
                    else
                    {
                        if ( dayValue > 30 ) goMonth = true;
                    }

                    if ( goMonth )
                    {
                        dayValue = 1;
                        monthValue++;
                        SetMonth( false );
                    }
                }
            }

            /// <summary>
            /// Gregorian month length; years divisible by 100 but not 400 are not leap years, so
            /// February 1900 has 28 days while February 2000 has 29.
            /// </summary>
            private int GetMaxDay()
            {
                if ( monthValue == 2 )
                {
                    if ( yearValue % 4 != 0 )
                        return 28;
                    else
                    {
                        if ( yearValue % 100 == 0 && yearValue % 400 != 0 )
                            return 28;
                        else
                            return 29;
                    }
                }
                else if ( monthValue == 1 || monthValue == 3 || monthValue == 5 || monthValue == 7 || monthValue == 8 || monthValue == 10 || monthValue == 12 )
                {
                    return 31;
                }
                else
                {
                    return 30;
                }
            }

            public void OnUpMonth()
            {
                monthValue++;
                SetMonth( true );
                // Reaching the current year locks year up; reaching the current month as well
                // locks month up and, if the day is past today's, pulls it back to today and locks
                // day up.
                if ( yearValue == maxYear )
                {
                    yearUpButton.interactable = false;
                    if ( monthValue == maxMonth )
                    {
                        monthUpButton.interactable = false;
                        if ( dayValue >= maxDay )
                        {
                            dayValue = maxDay;
                            dayUpButton.interactable = false;
                        }
                    }
                }
                TextSetting();
            }

            public void OnUpDay()
            {
                dayValue++;
                SetDay( true );
                // Year and month up are locked as soon as the current month of the current year is
                // shown, so further increments come only from the day button until it reaches
                // today.
                if ( yearValue == maxYear && monthValue == maxMonth )
                {
                    yearUpButton.interactable = false;
                    monthUpButton.interactable = false;
                    if ( dayValue == maxDay )
                        dayUpButton.interactable = false;
                }
                TextSetting();
            }

            public void OnUpYear()
            {
                yearValue++;
                // Clamps the day for the new year, so Feb 29 2004 moved up becomes Feb 28 2005.
                SetDay( false );
                if ( yearValue == maxYear )
                {
                    yearUpButton.interactable = false;
                    // A month later than the current month would be a future date, so both month
                    // and day are pulled back to today's date.
                    if ( monthValue > maxMonth )
                    {
                        monthValue = maxMonth;
                        monthUpButton.interactable = false;
                        dayValue = maxDay;
                        dayUpButton.interactable = false;
                    }
                    else if ( monthValue == maxMonth )
                    {
                        monthUpButton.interactable = false;
                        if ( dayValue >= maxDay )
                        {
                            dayValue = maxDay;
                            dayUpButton.interactable = false;
                        }
                    }
                }
                TextSetting();
            }

            /// <summary>
            /// Stepping backward moves away from today, so the month and day up buttons are
            /// re-enabled; the year up button keeps its state.
            /// </summary>
            public void OnDownMonth()
            {
                monthUpButton.interactable = true;
                dayUpButton.interactable = true;
                monthValue--;
                SetMonth( true );
                TextSetting();
            }

            public void OnDownDay()
            {
                dayUpButton.interactable = true;
                dayValue--;
                SetDay( true );
                // Month up stays locked in the current year unless the month has dropped below the
                // current month, for example after stepping back from the first of the current
                // month.
                if ( yearValue == maxYear )
                {
                    if ( monthValue < maxMonth )
                        monthUpButton.interactable = true;
                }
                else
                    monthUpButton.interactable = true;
                TextSetting();
            }

            /// <summary>
            /// One year back is below the cap, so all three up buttons are enabled again.
            /// </summary>
            public void OnDownYear()
            {
                yearUpButton.interactable = true;
                monthUpButton.interactable = true;
                dayUpButton.interactable = true;
                yearValue--;
                SetDay( false );
                TextSetting();
            }

            /// <summary>
            /// Compares the whole-year difference with limitAge and, when they are equal, checks
            /// whether this year's birthday has been reached. With limit 13 on 15 Mar 2024, a date
            /// of 15 Mar 2011 passes and 16 Mar 2011 fails.
            /// </summary>
            private bool IsUpAge()
            {
                DateTime dateTime = DateTime.UtcNow;
                long ticks = dateTime.Ticks;
                dateTime = new DateTime(ticks).ToLocalTime();
                int monthValue2 = dateTime.Month;
                int dayValue2 = dateTime.Day;
                int yearValue2 = dateTime.Year;

                if ( yearValue2 - yearValue > limitAge )
                {
                    return true;
                }
                else
                {
                    if ( yearValue2 - yearValue == limitAge )
                    {
                        if ( monthValue2 > monthValue )
                        {
                            return true;
                        }
                        else if ( monthValue2 == monthValue )
                        {
                            if ( dayValue2 >= dayValue )
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// The result is delivered before the popup is destroyed; callback must already be set,
            /// as ShowCoppaPopup does.
            /// </summary>
            public void OnConfirm()
            {
                callback( this, IsUpAge() );
                Close();
            }

            /// <summary>
            /// Reports a failed check but leaves the popup open.
            /// </summary>
            public void OnCancel()
            {
                callback( this, false );
            }

            public void Close()
            {
                GameObject.Destroy( gameObject );
            }
        }

    }
}
