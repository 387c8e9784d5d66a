/*
 * Groups the keypad types shared by the password screens: Keypad pairs an image path with a key
 * string, and KeypadLimit pairs a time with an action. DeepCopy copies an object through a JSON
 * round trip.
 */
using System;
using UnityEngine;

namespace MidaVex.Security.Data
{
    [Serializable]
    internal class DigitCodeData
    {
        [Serializable]
        public class Keypad
        {
            public string path;
            public string key;
        }

        [Serializable]
        public class KeypadLimit
        {
            public int time;
            public string action;
        }

        internal static T DeepCopy<T>(T obj)
        {
            if (obj == null)
                return obj;

            return JsonUtility.FromJson<T>(JsonUtility.ToJson(obj));
        }
    }
}
