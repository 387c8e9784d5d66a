/*
 * Holds a restriction popup: content text, a time guide with minute and second values and their
 * labels, and a confirm button with its action.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal sealed class PopupRestrictData : BaseData
    {
        [Serializable]
        public class Content
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class TimeGuide
        {
            public List<StylishText> text;
            /// <summary>
            /// min and sec are plain ints, and each has its own label string.
            /// </summary>
            public int min;
            public string min_label;
            public int sec;
            public string sec_label;
        }

        [Serializable]
        public class Confirm
        {
            public List<StylishText> text;
            public string action;
        }

        public Content content;
        public TimeGuide time_guide;
        public Confirm confirm;
    }
}
