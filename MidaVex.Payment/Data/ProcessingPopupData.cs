/*
 * Holds the processing popup's title, content and button text, filled by JsonUtility.
 */
using System;
using UnityEngine;

namespace MidaVex.Payment.Data
{
    [Serializable]
    internal sealed class ProcessingPopupData
    {
        public string title;
        public string content;
        public string button;
    }
}
