/*
 * Base class for the security screens as Unity components. A subclass builds itself from its data
 * in InitializeUI and reports taps through the given delegate. The manager uses the atomic busy
 * flag to drop overlapping requests and uses CloseUI to remove screens.
 */
namespace MidaVex.Security.UI {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using MidaVex.Security.Data;
    using MidaVex.Security.Data.Type;
    using MidaVex.Security.Util;
    using static MidaVex.Core.GameLog;

    internal abstract class BaseUI : MonoBehaviour
    {
        /// <summary>
        /// 0 means idle and 1 means a request is pending.
        /// </summary>
        private int _threadSafeActionFlag = 0;

        internal abstract void InitializeUI(BaseData data, Action<ActionType, string> action);
        public bool ThreadSafeActionFlag
        {
            // CompareExchange with 1 as both value and comparand reads the flag atomically without
            // changing it; the setter only moves between the two states.
            get { return Interlocked.CompareExchange(ref _threadSafeActionFlag, 1, 1) == 1; }
            set
            {
                if (value) Interlocked.CompareExchange(ref _threadSafeActionFlag, 1, 0);
                else Interlocked.CompareExchange(ref _threadSafeActionFlag, 0, 1);
            }
        }

        internal virtual void ResetDigitCode(BaseData data) { }

        /// <summary>
        /// Destroys the screen's GameObject and returns true, which lets the manager's RemoveAll
        /// drop it from its list.
        /// </summary>
        internal virtual bool CloseUI()
        {
            Destroy(gameObject);
            return true;
        }

        /// <summary>
        /// Styles are applied in listed order, each wrapping the previous result. For example, text
        /// "OK" with ["Red","Bold"] is made red, then bolded. A style with no case here leaves the
        /// text unchanged, and segments are joined with no separator.
        /// </summary>
        protected string CreateRichText(List<StylishText> StylishTexts)
        {
            StringBuilder resultText = new StringBuilder();

            foreach (var stylishText in StylishTexts)
            {
                string text = stylishText.text;
                foreach (var style in stylishText.style)
                {
                    switch (style.ToStyleType())
                    {
                        case StyleType.Nornmal: text = text.Normal(); break;
                        case StyleType.Red: text = text.Red(); break;
                        case StyleType.Blue: text = text.Blue(); break;
                        case StyleType.Black: text = text.Black(); break;
                        case StyleType.Gray: text = text.Gray(); break;
                        case StyleType.White: text = text.White(); break;
                        case StyleType.Bold: text = text.Bold(); break;
                        case StyleType.Underline: text = text.UnderLine(); break;
                        case StyleType.Large20: text = text.Large20(); break;
                    }
                }

                resultText.Append(text);
            }

            return resultText.ToString();
        }
    }
}
