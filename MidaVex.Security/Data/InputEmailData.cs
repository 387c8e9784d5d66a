/*
 * Holds the texts and actions of an email-entry screen: title bar, exit, title, content, input
 * label, cancel and confirm. Each part wraps StylishText runs, and exit, cancel and confirm also
 * carry an action string.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal sealed class InputEmailData : BaseData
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
        public class Title
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class Content
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class Input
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

        /// <summary>
        /// The field layout matches InputPhoneData, but each class declares its own nested types,
        /// so the two cannot be used in place of each other.
        /// </summary>
        public TitleBar title_bar;
        public Exit exit;
        public Title title;
        public Content content;
        public Input input;
        public Cancel cancel;
        public Confirm confirm;
    }
}
