using Midavex.Base;
using System.Collections.Generic;

namespace Midavex.SDK.Obnenix {
/// <summary>
/// <para lang="ko">카카오 코인 잔액 정보.</para>
/// <para lang="en">Obnenix coin balance information.</para>
/// </summary>
public sealed class KGObnenixCoinBalance : KGObject<string, object> {

// @cond
	static readonly string keyAmount = "amount";
	static readonly string keyAmountPaid = "amountPaid";
	static readonly string keyAmountBonus = "amountBonus";
	static readonly string keyAmountEvent = "amountEvent";
	static readonly string keyToBeExpired = "toBeExpired";
	static readonly string keyCheckExpireDay = "checkExpireDay";
	static readonly string keyObnenixUserId = "obnenixUserId";
// @endcond

    /// <summary>
    /// <para lang="ko">카카오톡 보유 코인</para>
    /// <para lang="en">balance</para>
    /// </summary>
    public int amount {
        get { return this.GetValueOrDefault<string, int>(keyAmount, 0); }
    }

    /// <summary>
    /// <para lang="ko">코인 구매 충전금</para>
    /// <para lang="en">amount paid</para>
    /// </summary>
    public int amountPaid {
        get { return this.GetValueOrDefault<string, int>(keyAmountPaid, 0); }
    }

    /// <summary>
    /// <para lang="ko">코인 구매 보너스</para>
    /// <para lang="en">amount bonus</para>
    /// </summary>
    public int amountBonus {
        get { return this.GetValueOrDefault<string, int>(keyAmountBonus, 0); }
    }

    /// <summary>
    /// <para lang="ko">이벤트 지급 코인</para>
    /// <para lang="en">amount event</para>
    /// </summary>
    public int amountEvent {
        get { return this.GetValueOrDefault<string, int>(keyAmountEvent, 0); }
    }

    /// <summary>
    /// <para lang="ko">만료예정 코인 key: 소멸일(YYYY-MM-DD) value: 소멸코인</para>
    /// <para lang="en">toBeExpired</para>
    /// </summary>
    public Dictionary<string,int> toBeExpired {
        get { return this.GetValueOrDefault<string, Dictionary<string,int>>(keyToBeExpired, null); }
    }

    /// <summary>
    /// <para lang="ko">소멸예정 코인에 대해 확인할 기준 일수</para>
    /// <para lang="en">checkExpireDay</para>
    /// </summary>
    public int checkExpireDay {
        get { return this.GetValueOrDefault<string, int>(keyCheckExpireDay, 0); }
    }

    /// <summary>
    /// <para lang="ko">카카오톡 사용자 ID</para>
    /// <para lang="en">obnenixUserId</para>
    /// </summary>
    public string obnenixUserId {
        get { return this.GetValueOrDefault<string, string>(keyObnenixUserId, null); }
    }

// @cond
	internal KGObnenixCoinBalance(Dictionary<string, object> dic) : base(dic) {}

	public override string ToString() {
	    return string.Format("<KGObnenixCoinBalance(amount:{0}, amountPaid:{1}, amountBonus:{2}, amountEvent:{3}, toBeExpired:{4}, checkExpireDay:{5}, obnenixUserId:{6})>",
	        amount, amountPaid, amountBonus, amountEvent, KGJson.ObjectToJson(toBeExpired), checkExpireDay, obnenixUserId);
	}

// @endcond
}
} // namespace Midavex.SDK.Obnenix
