/*
 * How a login was started: manually, automatically, or by token.
 */
namespace MidaVex.Editor.SDK.Authentication
{
    internal enum LoginType
    {
        Manual,
        Auto,
        TokenAuto
    }
}
