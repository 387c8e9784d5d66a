/*
 * The WebGL bridges: the browser build's .jslib functions (the browser host supplies them under these names) for the
 * session WebSocket, the browser's language and the Obnenix JavaScript SDK. Only the WebGL branches call them; in the
 * Editor (and on this host) NZSystemInternal.IsUnityEditor() is true and the websocket-sharp/HTTP branches run instead.
 * Callbacks reach native code as non-generic delegates; the callers pass their [MonoPInvokeCallback] statics.
 */
using System;
using System.Runtime.InteropServices;

namespace Midavex.Impl.Internal
{
    /// <summary>
    /// These delegate types are non-generic because a generic Action cannot be marshalled to native
    /// code; each wrapper below puts the caller's Action inside one of them.
    /// </summary>
    public delegate void NativeIntCallback(int value);
    public delegate void NativeIntIntCallback(int value1, int value2);
    public delegate void NativePtrCallback(IntPtr value);
    public delegate void NativeStringCallback(string value);

    /// <summary>
    /// Wraps one browser socket, identified by the integer that NativeWebSocket_Create returns;
    /// every later call passes that id so the native side can find the socket.
    /// </summary>
    public sealed class NativeWebSocket
    {
        [DllImport("__Internal")] static extern int NativeWebSocket_Create(string url);
        [DllImport("__Internal")] static extern string NativeWebSocket_GetError(int id);
        [DllImport("__Internal")] static extern void NativeWebSocket_SetOnOpen(int id, NativeIntCallback callback);
        [DllImport("__Internal")] static extern void NativeWebSocket_SetOnMessage(int id, NativePtrCallback callback);
        [DllImport("__Internal")] static extern void NativeWebSocket_SetOnError(int id, NativeIntCallback callback);
        [DllImport("__Internal")] static extern void NativeWebSocket_SetOnClose(int id, NativeIntIntCallback callback);
        [DllImport("__Internal")] static extern void NativeWebSocket_Send(int id, string message);
        [DllImport("__Internal")] static extern void NativeWebSocket_Close(int id);

        public int Id { get; private set; }
        /// <summary>
        /// Fetched from the native side on each access and never cached.
        /// </summary>
        public string Error { get { return NativeWebSocket_GetError(Id); } }

        /// <summary>
        /// The socket is created at construction, and its handlers are attached afterwards through
        /// the SetOn methods.
        /// </summary>
        public NativeWebSocket(string url) { Id = NativeWebSocket_Create(url); }

        public void SetOnOpen(Action<int> callback) { NativeWebSocket_SetOnOpen(Id, new NativeIntCallback(callback)); }
        /// <summary>
        /// The message arrives as an IntPtr rather than a string, so the callback has to read the
        /// data from that pointer itself.
        /// </summary>
        public void SetOnMessage(Action<IntPtr> callback) { NativeWebSocket_SetOnMessage(Id, new NativePtrCallback(callback)); }
        public void SetOnError(Action<int> callback) { NativeWebSocket_SetOnError(Id, new NativeIntCallback(callback)); }
        public void SetOnClose(Action<int, int> callback) { NativeWebSocket_SetOnClose(Id, new NativeIntIntCallback(callback)); }
        public void SendAsync(string message) { NativeWebSocket_Send(Id, message); }
        public void CloseAsync() { NativeWebSocket_Close(Id); }
    }

    /// <summary>A WebSocket close code (RFC 6455) and its meaning.</summary>
    public sealed class CloseError
    {
        public int code { get; private set; }
        public string message { get; private set; }

        /// <summary>
        /// Maps the close codes listed here to text; any other code, such as 1005 or 1010, gives
        /// "Unknown close code" and keeps the code. For example, Get(1006) yields code 1006 with
        /// the message "Abnormal closure".
        /// </summary>
        public static CloseError Get(int code)
        {
            string message;
            switch (code)
            {
                case 1000: message = "Normal closure"; break;
                case 1001: message = "Going away"; break;
                case 1002: message = "Protocol error"; break;
                case 1003: message = "Unsupported data"; break;
                case 1006: message = "Abnormal closure"; break;
                case 1007: message = "Invalid payload data"; break;
                case 1008: message = "Policy violation"; break;
                case 1009: message = "Message too big"; break;
                case 1011: message = "Internal server error"; break;
                case 1015: message = "TLS handshake failure"; break;
                default: message = "Unknown close code"; break;
            }
            return new CloseError { code = code, message = message };
        }
    }

    public static class NativeSystem
    {
        /// <summary>
        /// The language comes back through the callback as a pointer instead of as a return value.
        /// </summary>
        [DllImport("__Internal")] static extern void NativeSystem_GetLanguage(NativePtrCallback callback);

        public static void GetNativeLanguage(Action<IntPtr> callback) { NativeSystem_GetLanguage(new NativePtrCallback(callback)); }
    }

    /// <summary>
    /// Each JS SDK operation comes in two parts, a SetOn call that registers the result callback
    /// and a call that starts the operation, so the callback has to be registered before the
    /// matching call if it is to receive that result.
    /// </summary>
    public sealed class KGObnenixJS
    {
        [DllImport("__Internal")] static extern void ObnenixJS_Init(string javascriptKey, NativeIntCallback onCreate);
        [DllImport("__Internal")] static extern void ObnenixJS_SetOnLogin(NativePtrCallback callback);
        [DllImport("__Internal")] static extern void ObnenixJS_Login();
        [DllImport("__Internal")] static extern void ObnenixJS_SetOnSignUp(NativeIntCallback callback);
        [DllImport("__Internal")] static extern void ObnenixJS_SignUp();
        [DllImport("__Internal")] static extern void ObnenixJS_SetOnRequestMe(NativePtrCallback callback);
        [DllImport("__Internal")] static extern void ObnenixJS_RequestMe(string accessToken);
        [DllImport("__Internal")] static extern void ObnenixJS_SetOnLogout(NativeIntCallback callback);
        [DllImport("__Internal")] static extern void ObnenixJS_Logout();
        [DllImport("__Internal")] static extern void ObnenixJS_SetOnFriendsProfiles(NativePtrCallback callback);
        [DllImport("__Internal")] static extern void ObnenixJS_LoadFriendsProfiles(int offset, int limit);
        [DllImport("__Internal")] static extern void ObnenixJS_SetOnImageUpload(NativeStringCallback callback);
        [DllImport("__Internal")] static extern void ObnenixJS_ImageUpload(byte[] image, int length);
        [DllImport("__Internal")] static extern void ObnenixJS_SetOnIsStoryUser(NativeIntCallback callback);
        [DllImport("__Internal")] static extern void ObnenixJS_IsStoryUser();
        [DllImport("__Internal")] static extern void ObnenixJS_SetOnStoryPost(NativeIntCallback callback);
        [DllImport("__Internal")] static extern void ObnenixJS_StoryPost(string content, byte[] image, int length);

        /// <summary>
        /// Construction starts the JS SDK with the given key, and it reports back through onCreate
        /// with an int.
        /// </summary>
        public KGObnenixJS(string javascriptKey, Action<int> onCreate) { ObnenixJS_Init(javascriptKey, new NativeIntCallback(onCreate)); }

        public void SetOnLogin(Action<IntPtr> callback) { ObnenixJS_SetOnLogin(new NativePtrCallback(callback)); }
        public void ObnenixLogin() { ObnenixJS_Login(); }
        public void SetOnSignUp(Action<int> callback) { ObnenixJS_SetOnSignUp(new NativeIntCallback(callback)); }
        public void SignUp() { ObnenixJS_SignUp(); }
        public void SetOnRequestMe(Action<IntPtr> callback) { ObnenixJS_SetOnRequestMe(new NativePtrCallback(callback)); }
        /// <summary>Asks for the signed-in user's profile with the JS SDK's own token.</summary>
        public void RequestMe() { ObnenixJS_RequestMe(null); }
        /// <summary>
        /// Sends the caller's token instead of leaving the choice to the JS SDK.
        /// </summary>
        public void RequestMe(string accessToken) { ObnenixJS_RequestMe(accessToken); }
        public void SetOnLogout(Action<int> callback) { ObnenixJS_SetOnLogout(new NativeIntCallback(callback)); }
        public void logout() { ObnenixJS_Logout(); }
        public void SetOnFriendsProfiles(Action<IntPtr> callback) { ObnenixJS_SetOnFriendsProfiles(new NativePtrCallback(callback)); }
        /// <summary>
        /// Offset and limit are passed to the native side unchanged.
        /// </summary>
        public void LoadFriendsProfiles(int offset, int limit) { ObnenixJS_LoadFriendsProfiles(offset, limit); }
        public void SetOnImageUpload(Action<string> callback) { ObnenixJS_SetOnImageUpload(new NativeStringCallback(callback)); }
        /// <summary>
        /// The length travels separately because the native side gets the array without its length;
        /// a null image throws here, before any native call.
        /// </summary>
        public void ImageUpload(byte[] image) { ObnenixJS_ImageUpload(image, image.Length); }
        public void SetOnIsStoryUser(Action<int> callback) { ObnenixJS_SetOnIsStoryUser(new NativeIntCallback(callback)); }
        public void IsStoryUser() { ObnenixJS_IsStoryUser(); }
        public void SetOnStoryPost(Action<int> callback) { ObnenixJS_SetOnStoryPost(new NativeIntCallback(callback)); }
        /// <summary>
        /// Follows the same pattern as ImageUpload, with the content passed as a string; a null
        /// image throws before any native call.
        /// </summary>
        public void StoryPost(string content, byte[] image) { ObnenixJS_StoryPost(content, image, image.Length); }
    }
}
