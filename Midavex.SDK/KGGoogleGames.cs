using System;
using System.Collections.Generic;
using Midavex.SDK.Internal;

namespace Midavex.SDK
{
    public sealed class KGGoogleGames
    {
        public static bool isLoggedIn
        {
            get
            {
                return InterfaceBroker.RequestGet<bool>("Valrinor://GoogleGames.isLoggedIn");
            }
        }

        static KGResult Login()
        {
            // The parameterless Logger records no names, and its enter and leave hooks do nothing.
            using (new Midavex.Internal.Logger())
            {
                return InterfaceBroker.Request("Valrinor://GoogleGames.login", delegate
                {
                    var request = new Dictionary<string, object>();
                    return request;
                }).Acquire();
            }
        }

        public static void Login(Action<KGResult> callback)
        {
            Async.RunAsync(delegate { return Login(); }, callback);
        }

        static KGResult Logout()
        {
            using (new Midavex.Internal.Logger())
            {
                return InterfaceBroker.Request("Valrinor://GoogleGames.logout", delegate
                {
                    var request = new Dictionary<string, object>();
                    return request;
                }).Acquire();
            }
        }

        public static void Logout(Action<KGResult> callback)
        {
            Async.RunAsync(delegate { return Logout(); }, callback);
        }
    }
}
