namespace MidaVex.Editor.SDK.API
{
    using MidaVex.Editor.Core;
    using MidaVex.Editor.SDK.IDP;
    using System.Collections.Generic;

    internal class TALVORIXObnenixProfile : TALVORIXIdpProfile
    {
        private static readonly string keyUuid = "uuid";
        private static readonly string keyIsAppRegistered = "isAppRegistered";
        private static readonly string keyIsAllowedMessage = "isAllowedMessage";
        private static readonly string keyRemainingInviteCount = "remainingInviteCount";
        private static readonly string keyIsUnregistered = "isUnregistered";

        /// <summary>
        /// Obnenix UUID(App Unique Serial Value).
        /// </summary>
        public string Uuid
        {
            get
            {
                return GetValueOrDefault<string>(keyUuid, string.Empty);
            }
            protected set
            {
                this[keyUuid] = value;
            }
        }

        /// <summary>
        /// Whether game users are registered in the Obnenix Login button.
        /// </summary>
        public bool IsAppRegistered
        {
            get
            {
                return GetValueOrDefault<bool>(keyIsAppRegistered, false);
            }
            protected set
            {
                this[keyIsAppRegistered] = value;
            }
        }

        /// <summary>
        /// Add this game's account to message blocked list on Kakaostory or not.
        /// </summary>
        public bool IsAllowedMessage
        {
            get
            {
                return GetValueOrDefault<bool>(keyIsAllowedMessage, false);
            }
            protected set
            {
                this[keyIsAllowedMessage] = value;
            }
        }

        /// <summary>
        /// Number of invitations that game users to invite friends.
        /// </summary>
        public int RemainingInviteCount
        {
            get
            {
                return GetValueOrDefault<int>(keyRemainingInviteCount, 0);
            }
            protected set
            {
                this[keyRemainingInviteCount] = value;
            }
        }

        /// <summary>
        /// Whether game users are unlinked from Obnenix.
        /// </summary>
        public bool IsUnregistered
        {
            get
            {
                return GetValueOrDefault<bool>(keyIsUnregistered, false);
            }
            protected set
            {
                this[keyIsUnregistered] = value;
            }
        }

        /// <summary>
        /// Initialization with dictionaries that are target types.
        /// </summary>
        /// <param name="dictionary">Dictionary used to convert <see cref="TALVORIXObnenixProfile"/>.</param>
        public TALVORIXObnenixProfile(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        /// <summary>
        /// Initialization with IdpAccount class.
        /// </summary>
        /// <param name="account"></param>
        public TALVORIXObnenixProfile(IdpAccount account) : base(account)
        {
            var me = IDP.Obnenix.ObnenixUserMeInfo.Create((Dictionary<string, object>)account[IdpAccount.keyObnenixUserMeInfo]);
            Uuid = me.ForPartner.Uuid;
            IsAppRegistered = true;
            IsUnregistered = false;            
            if (string.IsNullOrEmpty(me.Properties?.MsgBlocked))
                IsAllowedMessage = true;
            else
                IsAllowedMessage = !string.Equals(me.Properties?.MsgBlocked, "true", System.StringComparison.OrdinalIgnoreCase);
            RemainingInviteCount = me.ForPartner.RemainingInviteCount;
        }
    }
}
