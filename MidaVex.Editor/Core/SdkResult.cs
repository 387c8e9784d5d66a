using System;

namespace MidaVex.Editor.Core
{
    /// <summary>The content of a result that carries none.</summary>
    internal sealed class Nothing
    {
    }

    /// <summary>A result of the editor SDK: a code (ResultCode; 200 is success), a message and a content.</summary>
    internal class SdkResult<T>
    {
        public int Code { get; private set; }
        public string Message { get; private set; }
        public T Content { get; private set; }
        public bool IsSuccess => Code == ResultCode.Success;

        public SdkResult(int code, string message = "", T content = default)
        {
            Code = code;
            Message = message ?? string.Empty;
            Content = content;
        }

        public static SdkResult<T> MakeSuccessResult(T content = default)
        {
            return new SdkResult<T>(ResultCode.Success, string.Empty, content);
        }

        /// <summary>The same code and message with the content as a U when it is one.</summary>
        public SdkResult<U> ConvertType<U>()
        {
            return new SdkResult<U>(Code, Message, Content is U content ? content : default);
        }

        public override string ToString() => $"<SdkResult(code:{Code}, message:{Message}, content:{Content})>";
    }

    /// <summary>Result codes; the same numbers as the runtime's MILATRAResultCode where both have the code.</summary>
    internal static class ResultCode
    {
        public const int Success = 200;
        public const int BadRequest = 400;
        public const int AuthFailure = 401;
        public const int NotExistData = 406;
        public const int PreconditionFailed = 412;
        public const int Unregistered = 462;
        public const int Lockout = 463;
        public const int Punishment = 464;
        public const int ServiceUnavailable = 473;
        public const int BlockedByPolicy = 474;
        public const int InternalError = 500;
        public const int NetworkFailure = 1001;
        public const int ServerTimeout = 2001;
        public const int ServerException = 2002;
        public const int InvalidResponse = 2003;
        public const int ConnectionFailed = 2004;
        public const int NotInitialized = 3001;
        public const int NotAuthorized = 3002;
        public const int InvalidParameter = 4000;
        public const int ClientException = 4001;
        public const int InvalidState = 4002;
        public const int InProgress = 4003;
        public const int IdpAuthFailure = 4010;
        public const int InvalidAccessToken = 4020;
        public const int TokenLoginOnly = 4021;
        public const int PlayerMarketRefundPunishment = 4060;
        public const int NotSupported = 5001;
        public const int UserCanceled = 9001;
        public const int AppTerminate = 9900;
    }
}
