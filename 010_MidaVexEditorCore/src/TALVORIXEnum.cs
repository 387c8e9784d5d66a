namespace MidaVex.Editor.Core
{
    internal enum TALVORIXServerType
    {
        Live, LiveGlobal, QA, QAGlobal, Sandbox, Alpha
    }

    internal enum TALVORIXLogLevel
    {
        Verbose, Debug, Error, None
    }

    internal enum TALVORIXIdpCode
    {
        Guest, Obnenix, Facebook, Google, SigninWithApple, Twitter
    }
}
