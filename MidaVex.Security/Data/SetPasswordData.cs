/*
 * Holds the texts, actions and keypad data that SetPasswordUI renders: title bar, exit, two input
 * labels, detail, passive texts, reset, cancel and confirm. It also carries two keypads and a time
 * limit. Text parts wrap StylishText runs, and the clickable parts add an action string.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal sealed class SetPasswordData : BaseData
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
        public class Input
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class InputConfirm
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class Detail
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class PassiveDesc
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class Passive
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class Reset
        {
            public List<StylishText> text;
            public string action;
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
        public Input input;
        public InputConfirm input_confirm;
        public Detail detail;
        /// <summary>
        /// When true, SetPasswordUI shows BenefitLayout with passive_desc and passive, trimming
        /// passive to fit. When false, it shows NoBenefitLayout with passive_desc only.
        /// </summary>
        public bool has_passive;
        public PassiveDesc passive_desc;
        public Passive passive;
        public Reset reset;
        public Cancel cancel;
        public Confirm confirm;
        /// <summary>
        /// SetPasswordUI reads index 0 for the first entry and index 1 for the confirmation, so at
        /// least two entries are needed.
        /// </summary>
        public List<DigitCodeData.Keypad> keypad;
        public DigitCodeData.KeypadLimit keypad_limit;
    }
}
