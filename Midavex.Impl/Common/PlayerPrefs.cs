/*
 * The implementation's persistent string store (notice and update read marks, the WebGL device id, promotion history,
 * the language code). It forwards to UnityEngine.PlayerPrefs; a null value deletes the key.
 */
namespace Midavex.Impl.Common
{
    public static class PlayerPrefs
    {
        public static string GetString(string key, string defaultValue)
        {
            return UnityEngine.PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            if (value == null) UnityEngine.PlayerPrefs.DeleteKey(key);
            else UnityEngine.PlayerPrefs.SetString(key, value);
        }

        public static void RemoveKey(string key)
        {
            UnityEngine.PlayerPrefs.DeleteKey(key);
        }
    }
}
