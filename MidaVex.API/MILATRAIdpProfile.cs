using System.Collections.Generic;
using MidaVex.Core;

namespace MidaVex.API
{
    public class MILATRAIdpProfile : MILATRAObject
    {
        internal static readonly string keyIdpCode = "idpCode";
        private static readonly string keyIdpUserId = "idpUserId";
        /**
         * 인증을 처리한 IdP(Identity Provider)을 구분하는 값입니다.
         */
        public MILATRAIdpCode IdpCode
        {
            get { return GetValueOrDefault(keyIdpCode, MILATRAIdpCode.Guest); }
        }
        /**
         * 인증을 처리한 IdP(Identity Provider)을 통해 획득할 수 있는 Idp 서비스 업체의 사용자 고유 ID입니다.
         */
        public string IdpUserId
        {
            get { return GetValueOrDefault(keyIdpUserId, string.Empty); }
        }

        internal MILATRAIdpProfile(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public override string ToString() => $"<MILATRAIdpProfile(" +
                                             $"idpCode:{StringUtil.ToLowerString(IdpCode)}, " +
                                             $"idpUserId:{IdpUserId})>";
    }
}
