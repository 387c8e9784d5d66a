/*
 * Carries a replacement keypad list and limit, which SetPasswordUI.ResetDigitCode deep-copies into
 * its screen data.
 */
using System;
using System.Collections.Generic;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal sealed class ResetDigitCodeData : BaseData
    {
        public List<DigitCodeData.Keypad> keypad;
        public DigitCodeData.KeypadLimit keypad_limit;
    }
}
