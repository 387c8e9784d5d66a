using System;
using MidaVex.Core;
using static MidaVex.Core.RawResult;

namespace MidaVex.API
{
	/**
	 * @brief The Enum of Obnenix IDP. <br>
	 * 
	 * @details Session.Login에서 사용하는 로그인 타입에 대한 JSON Dumps
	 */
	public enum MILATRAIdpCode
	{
		Guest,
		Obnenix,
		Facebook,
		Google,
		SigninWithApple,
		Twitter
	}

	/**
	 * @brief Log Level 
	 */
	public enum MILATRALogLevel
	{
		Verbose,
		Debug,
		Error,
		None
	}

	/**
	 * @brief Server Type
	 */
	public enum MILATRAServerType
	{
		Live,
		LiveGlobal,
		QA,
		QAGlobal,
		Sandbox,
		Alpha,
		Local
	}

	/**
	 * @brief Theme Type 
	 */
	public enum MILATRATheme
	{
		Light,
		Dark
	}

	/**
	 * @brief Push Option
	 */
	public enum MILATRAPushOption
	{
		Player,
		Night
	}

	/**
	 * @brief In App Update Status
	 */
	public enum MILATRAAppUpdateStatus
	{
		NoNeedToUpdate,
		UpdateRecommended,
		UpdateRequired
	}

	/**
	 * @brief Ad Consent for Ad Announcement 
	 */
	public enum MILATRAAdConsent
	{
		None,
		Enable,
		Disable
	}

	/**
	 * @brief 모든 API 호출 결과에 대한 콜백 메소드 타입
	 */
	public delegate void MILATRAResultCallback(MILATRAResult result);
	
	/**
	 * @brief 콘텐츠 리턴이 있는 API 호출 결과에 대한 콜백 메소드 타입
	 */
	public delegate void MILATRAResultCallback<T>(MILATRAResult<T> result);
}
