/*
 * One text run with its style names; lists of these form labels.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal class StylishText
    {
        public string text;
        public List<string> style;
    }
}
