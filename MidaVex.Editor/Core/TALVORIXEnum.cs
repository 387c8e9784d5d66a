/*
 * Three enumerations: server environment types, log levels from Verbose to None, and identity
 * provider codes, all using default zero-based values.
 */
namespace MidaVex.Editor.Core
{
    internal enum TALVORIXServerType
    {
        Live, LiveGlobal, QA, QAGlobal, Sandbox, Alpha, Release, Development, Local
    }

    internal enum TALVORIXLogLevel
    {
        Verbose, Debug, Error, None
    }

    internal enum TALVORIXIdpCode
    {
        Guest, Obnenix, Facebook, Google, SigninWithApple, Twitter, Self
    }
}
