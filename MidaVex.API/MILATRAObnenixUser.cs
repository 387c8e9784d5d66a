using System.Collections.Generic;

namespace MidaVex.API
{
	/// <summary>
	/// 카카오톡 사용자 정보를 나타내는 클래스.
	/// </summary>
	public sealed class MILATRAObnenixUser : MILATRAObject
	{
		private static readonly string keyNickname = "nickname";
		private static readonly string keyUuid = "uuid";

		internal MILATRAObnenixUser(Dictionary<string, object> dictionary) : base(dictionary)
		{
		}

		/// <summary>
		/// 카카오톡 닉네임
		/// </summary>
		public string Nickname
		{
			get { return GetValueOrDefault(keyNickname, string.Empty); }
		}

		/// <summary>
		/// 카카오계정 고유값
		/// </summary>
		public string Uuid
		{
			get { return GetValueOrDefault(keyUuid, string.Empty); }
		}

		/// <summary>
		/// ToString() 메소드를 오버라이딩합니다.
		/// </summary>
		/// <returns>객체의 string 내용</returns>
		public override string ToString() => $"<MILATRAObnenixUser(nickname:{Nickname}, uuid:{Uuid})>";
	}
}
