using MidaVex.Core;
using System.Collections.Generic;

namespace MidaVex.API
{
	/// <summary>
	/// 기본 Result 클래스.
	/// 콜백으로 반환되는 결과의 기본 클래스입니다.
	/// </summary>
	public sealed class MILATRAResult : MILATRAObject
	{
		private static readonly string keyCode = "code";
		private static readonly string keyMessage = "message";
		private static readonly string keyRawContent = "rawContent";

		internal MILATRAResult(int code, string message)
		{
			Code = code;
			Message = message;
		}

		internal MILATRAResult(Core.RawResult.ResponseBody result)
		{
			Code = result.Code;
			Message = result.Message;
			RawContent = result.Content;
		}

		/// <summary>
		/// 응답 코드
		/// </summary>
		public int Code
		{
			get { return GetValueOrDefault(keyCode, MILATRAResultCode.Failure); }
			private set { this[keyCode] = value; }
		}

		/// <summary>
		/// 응답 코드 문자열
		/// </summary>
		public string Message
		{
			get { return GetValueOrDefault(keyMessage, string.Empty); }
			private set { this[keyMessage] = value; }
		}

		internal Dictionary<string, object> RawContent
		{
			get { return GetValueOrDefault(keyRawContent, new Dictionary<string, object>()); }
			private set { this[keyRawContent] = value; }
		}

		/// <summary>
		/// 응답 성공 여부
		/// </summary>
		public bool IsSuccess => Code == MILATRAResultCode.Success;

		internal static MILATRAResult CreateNotSupportedResult()
		{
			return new MILATRAResult(MILATRAResultCode.NotSupported, "Not Supported on this platform");
		}

		/// <summary>
		/// ToString() 메소드를 오버라이딩합니다.
		/// </summary>
		/// <returns>객체의 string 내용</returns>
		public override string ToString() => $"<KGResult(code:{Code}, message:{Message}, content:null>";
	}
}
