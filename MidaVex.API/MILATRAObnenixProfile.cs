using MidaVex.Core;
using System.Collections.Generic;

namespace MidaVex.API
{
	/// <summary>
	/// Obnenix talk에 로그인 된 유저의 자세한 정보가 담겨있습니다.
	/// </summary>
	public class MILATRAObnenixProfile : MILATRAIdpProfile
	{
		private static readonly string keyUuid = "uuid";
		private static readonly string keyIsAppRegistered = "isAppRegistered";
		private static readonly string keyIsAllowedMessage = "isAllowedMessage";
		private static readonly string keyRemainingInviteCount = "remainingInviteCount";
		private static readonly string keyIsUnregistered = "isUnregistered";
		private static readonly string keyGroupUserToken = "groupUserToken";

		/// <summary>
		/// <para>MILATRAObnenixProfile 생성자.</para>
		/// <para>괌 인터페이스에서 얻어온 카카오프로필 딕셔너리를 전달해 인스턴스를 생성할때 사용합니다.</para>
		/// </summary>
		/// <param name="dictionary">카카오프로필 딕셔너리</param>
		internal MILATRAObnenixProfile(Dictionary<string, object> dictionary) : base(dictionary)
		{
		}

		/// <summary>
		/// 서비스 내에서 카카오계정 별 고유값입니다.
		/// </summary>
		public string Uuid
		{
			get
			{
				return GetValueOrDefault(keyUuid, string.Empty);
			}
		}

		/// <summary>
		/// 유저의 앱 가입 여부입니다. obnenix 로그인이 완료된 상태에서만 확인 가능합니다.
		/// </summary>
		public bool IsAppRegistered
		{
			get
			{
				return GetValueOrDefault(keyIsAppRegistered, false);
			}
		}

		/// <summary>
		/// 유저의 메시지 수신 여부입니다. 
		/// 가입여부와 메시지 수신여부 모두 YES일 경우 앱 메시지 발신이 가능합니다. 
		/// obnenix 로그인이 완료된 상태에서만 확인 가능합니다.
		/// </summary>
		public bool IsAllowedMessage
		{
			get
			{
				return GetValueOrDefault(keyIsAllowedMessage, false);
			}
		}

		/// <summary>
		/// 단일 메시지 전송 건 수 중 남은 건 수입니다. obnenix 로그인이 완료된 상태에서만 확인 가능합니다.
		/// </summary>
		public int RemainingInviteCount
		{
			get
			{
				return GetValueOrDefault(keyRemainingInviteCount, 0);
			}
		}

		/// <summary>
		/// 유저의 연결 해제 결과입니다. obnenix 계정 연결을 해제하여 서비스에 연결이 끊어진 경우 YES 입니다. 
		/// <para>해당 경우 로그인 성공이 반환되더라도 서비스 사용이 제한됩니다.</para> 
		/// obnenix 로그인이 완료된 상태에서만 확인 가능합니다.
		/// </summary>
		public bool IsUnregistered
		{
			get
			{
				return GetValueOrDefault(keyIsUnregistered, false);
			}
		}

		/// <summary>
		/// 그룹 유저 토큰입니다. Obnenix group userName의 그룹 유저 토큰과 동일한 값으로 <code>MILATRA.ObnenixTalk.sendGameMessage</code> 호출 시 메시지 대상으로 사용됩니다.
		/// obnenix 로그인이 완료된 상태에서만 확인 가능합니다.
		/// </summary>
		public string GroupUserToken
		{
			get
			{
				return GetValueOrDefault(keyGroupUserToken, string.Empty);
			}
		}

		/// <summary>
		/// ToString() 메소드를 오버라이딩합니다.
		/// </summary>
		/// <returns>객체의 string 내용</returns>
		public override string ToString() => $"<MILATRAObnenixProfile(idpCode:{IdpCode.ToLowerString()}, " +
													   $"idpUserId:{IdpUserId}, uuid:{Uuid}, isAppRegistered:{IsAppRegistered}, isAllowedMessage:{IsAllowedMessage}, " +
													   $"remainingInviteCount:{RemainingInviteCount}, isUnregistered:{IsUnregistered}, groupUserToken:{GroupUserToken})>";
	}
}
