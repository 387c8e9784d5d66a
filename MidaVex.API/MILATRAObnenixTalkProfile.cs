using System.Collections.Generic;

namespace MidaVex.API
{
	/// <summary>
	/// ObnenixTalk에 로그인 된 유저의 프로필 정보 입니다.
	/// </summary>
	public class MILATRAObnenixTalkProfile : MILATRAObject
	{
		private static readonly string keyNickname = "nickname";
		private static readonly string keyProfileImageUrl = "profileImageUrl";
		private static readonly string keyThumbnailImageUrl = "thumbnailImageUrl";

		/// <summary>
		/// <para>MILATRAObnenixTalkProfile 생성자.</para>
		/// <para>괌 인터페이스에서 얻어온 ObnenixTalk프로필 딕셔너리를 전달해 인스턴스를 생성할때 사용합니다.</para>
		/// </summary>
		/// <param name="dictionary">ObnenixTalk프로필 딕셔너리</param>
		internal MILATRAObnenixTalkProfile(Dictionary<string, object> dictionary) : base(dictionary)
		{
		}

		/// <summary>
		/// 사용자 닉네임 정보를 반환합니다.
		/// </summary>
		public string Nickname
		{
			get
			{
				return GetValueOrDefault(keyNickname, string.Empty);
			}
		}

		/// <summary>
		/// 사용자 프로필 이미지 URL 정보를 반환합니다.
		/// </summary>
		public string ProfileImageUrl
		{
			get
			{
				return GetValueOrDefault(keyProfileImageUrl, string.Empty);
			}
		}

		/// <summary>
		/// 사용자 프로필 이미지의 썸네일 URL정보
		/// </summary>
		public string ThumbnailImageUrl
		{
			get
			{
				return GetValueOrDefault(keyThumbnailImageUrl, string.Empty);
			}
		}

		/// <summary>
		/// ToString() 메소드를 오버라이딩합니다.
		/// </summary>
		/// <returns>객체의 string 내용</returns>
		public override string ToString() => $"<MILATRAObnenixTalkProfile(nickname:{Nickname}, profileImageUrl:{ProfileImageUrl}, thumbnailImageUrl: {ThumbnailImageUrl})>";
	}
}
