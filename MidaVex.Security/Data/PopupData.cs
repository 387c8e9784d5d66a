/*
 * Holds a simple popup: its content text and a single confirm button with that button's action, on
 * top of BaseData's type and lang.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal sealed class PopupData : BaseData
    {
        [Serializable]
        public class Content
        {
            public List<StylishText> text;
        }

        [Serializable]
        public class Confirm
        {
            public List<StylishText> text;
            public string action;
        }

        public Content content;
        public Confirm confirm;
    }
}
