/*
 * Defines the result object that SDK calls report and the numeric codes it carries. A KGResult can
 * be built from a code and description, from a payload dictionary, or from an Impl.NZResult. The
 * NZResult dictionary goes to the same base constructor, so results from the local and the bridge
 * paths share one shape. The property overrides forward to KGApiResult unchanged. KGResultCode
 * lists the values that code can take, as static readonly ints.
 */
using Midavex.Base;
using System.Collections.Generic;

namespace Midavex.SDK
{
    /// <summary>
    /// Adds no behavior of its own; success testing, code, description and message all come from
    /// KGApiResult.
    /// </summary>
    public class KGResult : KGApiResult
    {
        /**
         * @if English
         * @brief Initialize
         * @elseif Korean
         * @brief 초기화
         * @endif
         */
        internal KGResult()
        {

        }

        /// <summary>
        /// Used by Success; only code and description are set here, and message is left unset.
        /// </summary>
        internal KGResult(int code, string description)
        {
            this.code = code;
            this.description = description;
        }

        /// <summary>
        /// Used by the bridge, which delivers each outcome as a payload dictionary.
        /// </summary>
        internal KGResult(Dictionary<string, object> dic) : base(dic)
        {

        }

        /// <summary>
        /// The only public constructor. The value from NZResult.GetDictionary is cast to a
        /// string-keyed dictionary, so it must be a Dictionary&lt;string, object&gt;.
        /// </summary>
        public KGResult(Impl.NZResult result) : base((Dictionary<string, object>)result.GetDictionary())
        {

        }

        /**
         * @if English
         * @brief Return the success handling result.
         *
         * * @param desc
         * The message to return.
         *
         * @return
         * Return the success handling result.
         *
         * @elseif Korean
         * @brief 성공 처리 결과를 반환 한다.
         *
         * @param desc
         * 반환할 메시지
         *
         * @return
         * 성공 처리 결과를 반환 한다.
         *
         * @endif
         */
        public static KGResult Success(string desc = "")
        {
            // Success() with no argument gives code 200 and an empty description.
            KGResult result = new KGResult(KGResultCode.Success, desc);
            return result;
        }


        public override string ToString()
        {
            // Prints the three fields; a field that is null prints as nothing, because
            // string.Format writes null arguments as empty text.
            return string.Format("<KGResult(code:{0}, description:{1}, message:{2})>",
                                 this.code,
                                 this.description,
                                 this.message);
        }

        /**
         * @if English
         * @brief It returns whether it is a successful result result.
         *
         * @return
         * should return true on success; otherwise, return false.
         *
         * @elseif Korean
         * @brief 성공한 결과 결과인지 여부를 돌려준다.
         *
         * @return
         * 성공 시 true가 되어야하며, 그렇지 않은 경우 false를 반환한다.
         *
         * @endif
         */
        public override bool isSuccess
        {
            get
            {
                // Whether a result counts as success is decided in KGApiResult; this override
                // passes that decision through unchanged.
                return base.isSuccess;
            }
        }

        /**
         * @if English
         * @brief Returns the result code.
         *
         * @return
         * result code
         *
         * @elseif Korean
         * @brief 결과 코드값을 돌려준다.
         *
         * @return
         * 결과 코드 값
         *
         * @endif
         */
        public override int code
        {
            get
            {
                // Returns the base code unchanged, like the description and message overrides
                // below.
                return base.code;
            }
        }

        /**
         * @if English
         * @brief Returns the result description.
         *
         * @return
         * Returns the result description.
         *
         * @elseif Korean
         * @brief 결과 설명값을 돌려준다.
         *
         * @return
         * 결과 설명값을 돌려준다.
         *
         * @endif
         */
        public override string description
        {
            get
            {
                return base.description;
            }
        }

        /**
         * @if English
         * @brief Returns the result message.
         *
         * @return
         * Returns the result message.
         *
         * @elseif Korean
         * @brief 메시지를 돌려준다.
         *
         * @return
         * 메시지를 돌려준다.
         *
         * @endif
         */
        public override string message
        {
            get
            {
                return base.message;
            }
        }
    }

    /// <summary>
    /// Extends the base code class. The values are static readonly fields rather than const, so
    /// they can't serve as switch case labels and must be compared with == or Equals against
    /// KGResult.code.
    /// </summary>
    public class KGResultCode : Midavex.Base.KGResultCode
    {

        /**
         * @if English
         * @brief Successful handling of the request delivered by the SDK is returned.
         *
         * @elseif Korean
         * @brief 요청이 정상적으로 처리됬을 때 반환된다.
         *
         * @endif
         */
        public static readonly int Success = 200;

        /**
         * @if English
         * @brief A request is a bad request error.
         *
         * @elseif Korean
         * @brief 요청이 잘못된 요청 오류.
         *
         * @endif
         */
        public static readonly int BadRequest = 400;

        /**
         * @if English
         * @brief Authentication error.
         *
         * @elseif Korean
         * @brief 인증 실패 오류.
         *
         * @endif
         */
        public static readonly int AuthFailure = 401;

        /**
         * @if English
         * @brief Authorization failed error.
         *
         * @elseif Korean
         * @brief 권한 부여 실패 오류.
         *
         * @endif
         */
        public static readonly int Forbidden = 403;

        /**
         * @if English
         * @brief The requested resource cannot be found.
         *
         * @elseif Korean
         * @brief 요청한 자원을 찾지 못함.
         *
         * @endif
         */
        public static readonly int NotFound = 404;

        /**
         * @if English
         * @brief Invalid requests due to the absence of the requested parameters.
         *
         * @elseif Korean
         * @brief 요청한 파라미터가 없어 잘못된 요청.
         *
         * @endif
         */
        public static readonly int NotExistData = 406;

        /**
         * @if English
         * @brief A request to connect a registered IDP account. To resolve conflicting IDP information, use the registered IDP account logged in, add a new IDP account. You should call the loginIntoIDP again.
         *
         * @elseif Korean
         * @brief 대상의 resource가 이미 사용중이다.
         *
         * @details
         *등록되어 있는 계정에 IDP 계정을 연동하려는 요청. 충돌하는 IDP 정보를 해결하려면 로그인 된 등록된 IDP 계정을 사용하고 새로운 IDP 계정을 추가하려면 로그인 IDP 방법을 다시 호출해야한다.
         *
         * @endif
         */
        public static readonly int AlreadyUsedIDPAccount = 406;
        /**
         * @if English
         * @brief Conflicting data exists.
         *
         * @elseif Korean
         * @brief 충돌하는 데이터 존재.
         *
         * @endif
         */
        public static readonly int ConflictData = 409;

        /**
         * @if English
         * @brief An error has occurred within the server.
         *
         * @elseif Korean
         * @brief 서버 내부에 오류가 발생함.
         *
         * @endif
         */
        public static readonly int InternalError = 500;

        /**
         * @if English
         * @brief Unable to provide service due to temporary overload or system maintenance caused by temporary overload or system maintenance.
         *
         * @elseif Korean
         * @brief 일시적인 과부하 또는 시스템 점검으로 현재 서비스를 제공할 수 없는 경우이다.
         *
         * @endif
         */
        public static readonly int ServiceUnavailable = 503;

        /**
         * @if English
         * @brief Internet connection problem
         *
         * @elseif Korean
         * @brief 인터넷 연결 문제
         *
         * @endif
         */
        public static readonly int NetworkFailure = 1001;

        /**
         * @if English
         * @brief The server timed out while responding to a request.
         *
         * @elseif Korean
         * @brief 요청에 응답하다가 서버가 일정시간내에 응답하지 못함.
         *
         * @endif
         */
        public static readonly int ServerTimeout = 2001;

        /// <summary>
        /// These codes continue the 2000 block after ServerTimeout (2001) and have no descriptions
        /// of their own.
        /// </summary>
        public static readonly int ServerException = 2002;
        public static readonly int ServerInvalidResponse = 2003;
        public static readonly int ServerConnectionFailed = 2004;

        /// <summary>
        /// Codes are grouped by thousands: 3000 to 3002 here, then 4000 to 4003 and a separate 4010
        /// below.
        /// </summary>
        public static readonly int InitializationFailed = 3000;
        public static readonly int NotInitialized = 3001;
        public static readonly int NotAuthorized = 3002;
        /// <summary>
        /// 4010 sits apart from the run from 4000 to 4003.
        /// </summary>
        public static readonly int InvalidParameter = 4000;
        public static readonly int ClientException = 4001;
        public static readonly int InvalidState = 4002;
        public static readonly int InProgress = 4003;
        public static readonly int IdpAuthFailure = 4010;

        public static readonly int NotSupported = 5001;

        /// <summary>
        /// Internal, so this field is visible only inside the SDK assembly; game code outside it
        /// can compare against 6001 but can't name this field.
        /// </summary>
        internal static readonly int APINotExists = 6001;

        /**
         * @if English
         * @brief An error was generated because the maximum monthly quota was exceeded.
         *
         * @elseif Korean
         * @brief 월간 사용 한도를 초과하여 발생하는 오류.
         *
         * @endif
         */
        public static readonly int ExceedMonthlyUsage = 7001;

        /**
         * @if English
         * @brief An error was generated because the maximum daily quota was exceeded.
         *
         * @elseif Korean
         * @brief 일간 사용 한도를 초과하여 발생하는 오류.
         *
         * @endif
         */
        public static readonly int ExceedDailyUsage = 7002;

        /// <summary>
        /// 7003 and 7004 continue the usage-limit block after ExceedMonthlyUsage (7001) and
        /// ExceedDailyUsage (7002).
        /// </summary>
        public static readonly int ExceedMaxUploadSize = 7003;

        public static readonly int ExceedMaxUploadNumber = 7004;

        /// <summary>
        /// 7101 starts a separate hundred inside the 7000 block, ahead of the 7200 codes below.
        /// </summary>
        public static readonly int MessageSettingDisabled = 7101;

        /**
         * @if English
         * @brief If th ere is no ObnenixTalk running on a mobile device.
         *
         * @elseif Korean
         * @brief 모바일 디바이스에 카카오톡이 실행중이지 않을경우.
         *
         * @endif
         */
        public static readonly int ObnenixTalkNotInstalled = 7201;

        /**
         * @if English
         * @brief using login message callback and no Obnenix account registered.
         *
         * @elseif Korean
         * @brief 로그인 메세지 콜백을 사용하며 등록된 카카오 계정이 없을경우.
         *
         * @endif
         */
        public static readonly int NotObnenixTalkUser = 7202;
        /**
         * @if English
         * @brief using login message callback under 14.
         *
         * @elseif Korean
         * @brief 로그인 메세지 콜백을 사용하며 14세 미만인경우.
         *
         * @endif
         */
        public static readonly int UnderAgePlayer = 7203;

        /**
         * @if English
         * @brief  If no Facebook app is installed.
         *
         * @elseif Korean
         * @brief 페이스북 앱이 설치되지 않은 경우.
         *
         * @endif
         */
        public static readonly int FacebookNotInstalled = 8001;

        /**
         * @if English
         * @brief If the user cancels the operation.
         *
         * @elseif Korean
         * @brief 유저가 취소한 경우.
         *
         * @endif
         */
        public static readonly int UserCanceled = 9001;

        /**
         * @if English
         * @brief If the game content is terminated through Game GNB.
         *
         * @elseif Korean
         * @brief GNB 를 통해 게임 컨텐츠를 종료 시킨 경우.
         *
         * @endif
         */
        public static readonly int AppTerminate = 9900;

        /**
         * @if English
         * @brief Indicates that an operation has failed but does not match any of the above error codes.
         *
         * @elseif Korean
         * @brief 오퍼레이션 수행이 실패한 경우이며 상기 오류 코드에 매칭되지 않는 경우.
         *
         * @endif
         */
        public static readonly int Failure = 9999;

        /**
         * @if English
         * @brief A request has been sent from the payment billing server due to instability or the connection has been closed.
         *
         * @elseif Korean
         * @brief 결제 빌링서버으로부터의 요청이 서버 불안정 또는 Connection이 끊어진경우 발생
         * @endif
         */
        public static readonly int GameshopPaymentServerUnstable = -3103;

        /**
         * @if English
         * @brief error when order token is invalid
         *
         * @elseif Korean
         * @brief 발급된 오더토큰이 유효하지 않은 경우 발생하는 에러
         *
         * @endif
         */
        public static readonly int GameshopInvalidOrderToken = -3104;

        /**
         * @if English
         * @brief error when completing the payment failed
         *
         * @elseif Korean
         * @brief 에러 - 결재완료가 실패한 경우
         * @endif
         */
        public static readonly int GameshopCompleteOrderFailed = -3106;

        /**
         * @if English
         * @brief error when access token is invalid
         *
         * @elseif Korean
         * @brief 사용자인증에 실패한 경우 발생하는 에러
         *
         * @endif
         */
        public static readonly int GameshopInvalidAccessToken = -3107;

        /**
         * @if English
         * @brief error when the order is completed
         *
         * @elseif Korean
         * @brief 결제완료처리된 건에 대한 결제완료 요청에 대해 발생하는 에러
         * @endif
         */
        public static readonly int GameshopAlreadyCompletedOrder = -3111;
    }
}
