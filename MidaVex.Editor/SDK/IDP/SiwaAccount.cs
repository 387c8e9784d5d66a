/*
 * IdpAccount subtype with no extra members; both constructors just forward to the base.
 */
using System.Collections.Generic;

namespace MidaVex.Editor.SDK.IDP
{
    internal class SiwaAccount : IdpAccount
    {
        public SiwaAccount() : base() { }
        public SiwaAccount(IDictionary<string, object> dictionary) : base(dictionary) { }
    }
}
