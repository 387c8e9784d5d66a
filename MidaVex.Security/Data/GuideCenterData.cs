/*
 * Holds the texts and actions of a centered guide dialog: title bar, exit, content, sub_content,
 * cancel and confirm. Each part wraps StylishText runs, and exit, cancel and confirm also carry an
 * action string.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal sealed class GuideCenterData : BaseData
    {
        [Serializable]
        public class TitleBar
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class Exit
        {
            public string action;
        }

        [Serializable]
        public class Content
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class Cancel
        {
            public List<StylishText> text;
            public string action;
        }

        [Serializable]
        public class Confirm
        {
            public List<StylishText> text;
            public string action;
        }

        public TitleBar title_bar;
        public Exit exit;
        public Content content;
        /// <summary>
        /// sub_content reuses the Content shape rather than declaring a type of its own.
        /// </summary>
        public Content sub_content;
        public Cancel cancel;
        public Confirm confirm;
    }
}
