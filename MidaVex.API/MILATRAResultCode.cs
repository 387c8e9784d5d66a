using System;

namespace MidaVex.API
{
    /**
     * 결과 코드
     * @since 2020. 9. 3.
     */
    public static class MILATRAResultCode
    {
        #region - HTTP Code

        /** 정상 처리 */
        public static int Success { get { return 200; } }

        /** 잘못된 요청값 */
        public static int BadRequest { get { return 400; } }

        /** 인증 실패(AccessToken 인증 실패) */
        public static int AuthFailure { get { return 401; } }

        /** 접근 권한이 없음 */
        public static int Forbidden { get { return 403; } }

        /** 데이터 없음 */
        public static int NotFound { get { return 404; } }

        /** 데이터 없음 */
        public static int NotExistData { get { return 406; } }

        /** 가입되지 않은 사용자 */
        public static int Unregistered { get { return 462; } }

        /** 잠금상태사용자*/
        public static int Lockout { get { return 463; } }

        /** 이용제재된 사용자 */
        public static int Punishment { get { return 464; } }

        /** 이미 사용된 IDP 계정 */
        public static int AlreadyUsedIDPAccount { get { return 465; } }

        /** 서비스 점검 중*/
        public static int ServiceUnavailable { get { return 473; } }

        /** 글로벌 제재 */
        public static int BlockedByPolicy { get { return 474; } }

        /** 정의되지 않은 에러 */
        public static int InternalError { get { return 500; } }

        #endregion

        #region - Client Code

        /** 통신 오류. */
        public static int NetworkFailure { get { return 1001; } }

        /** 서버 응답 시간 초과. */
        public static int ServerTimeout { get { return 2001; } }

        /** 서버 Exception. */
        public static int ServerException { get { return 2002; } }

        /** Invalid response. */
        public static int InvalidResponse { get { return 2003; } }

        /** Connection failed. */
        public static int ConnectionFailed { get { return 2004; } }

        /** 초기화 실패. */
        public static int InitializationFailed { get { return 3000; } }

        /** SDK가 초기화되지 않음. */
        public static int NotInitialized { get { return 3001; } }

        /** 유효하지 않은 요청. */
        public static int NotAuthorized { get { return 3002; } }

        /** 유효하지 않은 파라메타. */
        public static int InvalidParameter { get { return 4000; } }

        /** SDK 내부 오류. */
        public static int ClientException { get { return 4001; } }

        /** 상태가 비정상임. */
        public static int InvalidState { get { return 4002; } }

        /** 처리중임. */
        public static int InProgress { get { return 4003; } }

        /** IDP access token이 유효하지 않음. */
        public static int IdpAuthFailure { get { return 4010; } }

        /** 기기등록이 필요함. */
        public static int DeviceRegistrationRequired { get { return 4011; } }

        /** 패스워드 등록 필요함. */
        public static int PasswordRegistrationRequired { get { return 4012; } }

        /** 접근할 수 없음. */
        public static int NotAllowedAccess { get { return 4013; } }

        /** Apple 로그인 시 Sign in with Apple 동의 필요. */
        public static int LoginSignInWithAppleRequired { get { return 4030; } }

        /** 퍼블리셔 계정에 등록한 결제 수단을 비정상적인 방법으로 사용한 경우에 제재됨. */
        public static int PlayerMarketRefundPunishment { get { return 4060; } }

        /** 지원하지 않음. */
        public static int NotSupported { get { return 5001; } }

        /** 연령 제한 사용자. */
        public static int UnderAgePlayer { get { return 5101; } }
        /** 본인인증 미완료 사용자. */
        public static int VerifyIdentificationFailed { get { return 5102; } }

        /** 호출한 API가 없음. */
        public static int APINotExists { get { return 6001; } }

        /** 유효하지 않은 인증 정보. */
        public static int InvalidAuthorized { get { return 6100; } }

        /** 유효하지 않은 subId. */
        public static int InvalidSubId { get { return 6101; } }

        /** 유효하지 않은 서명 인증정보. */
        public static int InvalidKeyId { get { return 6102; } }

        /** 유효하지 않은 인증번호. */
        public static int InvalidCode { get { return 6103; } }

        /** 완성되지 않은 약관 구성정보. (플레이어 Console에서 약관정보를 완성시켜야 함) */
        public static int IncompleteAddOnService { get { return 6104; } }

        /** 이미 구독 중인 서비스임. */
        public static int AlreadyCompleteService { get { return 6105; } }

        /** 앱 내 서비스 약관 확인 연결이 실패함. */
        public static int AddOnServiceFailed { get { return 6106; } }

        /** 구매가 허용되지 않음. */
        public static int NotAllowedPurchase { get { return 6200; } }

        /** Connection Fail. */
        public static int MarketDisconnected { get { return 6201; } }

        /** 유효하지 않은 상품. */
        public static int InvalidProduct { get { return 6202; } }

        /** 이미 구입한 상품으로 소비되지 않은 아이템 존재. */
        public static int ItemAlreadyOwned { get { return 6203; } }

        /** 구매 실패. */
        public static int PurchaseFailed { get { return 6204; } }

        /** 보호자 동의 요청을 한 '만 14세 미만' 회원이 결제를 시도할 때 발생. */
        public static int PurchaseDeferred { get { return 6205; } }

        /** 구매가 제한된 통화. */
        public static int BlockedCurrency { get { return 6210; } }

        /** 구매가 중단됨. */
        public static int PurchaseIncompleted { get { return 6220; } }

        /** 마켓 상품 조회 오류. */
        public static int MarketProductsQueryError { get { return 6241; } }

        /** 유효하지 않은 복원 상품. */
        public static int InvalidRefundProducts { get { return 6251; } }

        /** 이번 달 사용한도 초과. */
        public static int ExceedMonthlyUsage { get { return 7001; } }

        /** 일일 사용한도 초과. */
        public static int ExceedDailyUsage { get { return 7002; } }

        /** 업로드 사이즈 초과. */
        public static int ExceedMaxUploadSize { get { return 7003; } }

        /** 업로드 개수 초과. */
        public static int ExceedMaxUploadNumber { get { return 7004; } }

        /** 메시지 전송 중지. */
        public static int MessageSettingDisabled { get { return 7101; } }

        /** 카카오톡 사용자가 아님. */
        public static int NotObnenixTalkUser { get { return 7202; } }

        /** 멀티 결과 챗창에서는 메시지 못보냄. */
        public static int SendMessageInMultiPicker { get { return 7301; } }

        /** 페이스북 미설치. */
        public static int FacebookNotInstalled { get { return 8001; } }

        /** PlayService()미설치. */
        public static int GooglePlayServiceNotAvailable { get { return 8002; } }

        /** 사용자 취소. */
        public static int UserCanceled { get { return 9001; } }

        /** 기타 Error. */
        public static int Failure { get { return 9999; } }
        #endregion
    }
}
