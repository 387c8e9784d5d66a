/*
 * The bridge's side on the desktop and in the Editor: it answers, from Midavex.Impl, the requests the SDK sends without
 * a platform branch of its own, and every other request at once with NotSupported (5001). Answers go back the way a
 * native SDK's do: sync ones as the call's value, async ones through InterfaceBroker.NotifyResponse on the main thread.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;
using Midavex.Base.Unity;
using Midavex.Impl;

namespace Midavex.SDK.Internal
{
    /// <summary>
    /// RequestSync consults only the getters table, so a set* or Session.request uri sent
    /// synchronously gets the NotSupported answer. RequestAsync tries the requests table first and
    /// then answers a getter uri through RequestSync, so each getter works either way.
    /// </summary>
    internal sealed class EditorInterfaceBroker : IInterfaceBrokerImpl
    {
        private static readonly string notiOnlinePush = "Noti://Session.notifyOnlinePushMessage";

        /// <summary>Values answered at once, as contents "value".</summary>
        private static readonly Dictionary<string, Func<object>> getters = new Dictionary<string, Func<object>>
        {
            { "Zinny://LocalPlayer.getCurrentPlayer", () => AsDict(Impl.KGLocalPlayer.currentPlayer) },
            { "Zinny://Application.getConfiguration", () => Impl.KGSession.configuration.AsDictionary() },
            { "Zinny://Application.getSdkVersion", () => Impl.KGSession.sdkVersion },
            { "Zinny://Internal.getCurrentInfodesk", () => AsDict(KGInternal.currentInfodesk) },
            { "Zinny://Internal.getAccessTokenExpiryTime", () => KGInternal.accessTokenExpiryTime },
            { "Zinny://PlayerGameData.getLevel", () => KGPlayerGameData.level },
            { "Zinny://PlayerGameData.getGrade", () => KGPlayerGameData.grade },
            { "Zinny://PlayerGameData.getCohort1", () => KGPlayerGameData.cohort1 },
            { "Zinny://PlayerGameData.getCohort2", () => KGPlayerGameData.cohort2 },
            { "Zinny://PlayerGameData.getCohort3", () => KGPlayerGameData.cohort3 },
            { "Zinny://PlayerGameData.getCohort4", () => KGPlayerGameData.cohort4 },
            { "Zinny://PlayerGameData.getCohort5", () => KGPlayerGameData.cohort5 },
        };

        /// <summary>Requests answered by Midavex.Impl: the parameters and the answer (result, contents).</summary>
        private static readonly Dictionary<string, Action<Dictionary<string, object>, Action<NZResult, Dictionary<string, object>>>> requests =
            new Dictionary<string, Action<Dictionary<string, object>, Action<NZResult, Dictionary<string, object>>>>
        {
            { "Zinny://PlayerGameData.setLevel", (p, answer) => { KGPlayerGameData.level = Convert.ToInt32(p["level"]); answer(NZResult.Success(), null); } },
            { "Zinny://PlayerGameData.setGrade", (p, answer) => { KGPlayerGameData.grade = Convert.ToInt32(p["grade"]); answer(NZResult.Success(), null); } },
            { "Zinny://PlayerGameData.setCohort1", (p, answer) => { KGPlayerGameData.cohort1 = (string)p["cohort"]; answer(NZResult.Success(), null); } },
            { "Zinny://PlayerGameData.setCohort2", (p, answer) => { KGPlayerGameData.cohort2 = (string)p["cohort"]; answer(NZResult.Success(), null); } },
            { "Zinny://PlayerGameData.setCohort3", (p, answer) => { KGPlayerGameData.cohort3 = (string)p["cohort"]; answer(NZResult.Success(), null); } },
            { "Zinny://PlayerGameData.setCohort4", (p, answer) => { KGPlayerGameData.cohort4 = (string)p["cohort"]; answer(NZResult.Success(), null); } },
            { "Zinny://PlayerGameData.setCohort5", (p, answer) => { KGPlayerGameData.cohort5 = (string)p["cohort"]; answer(NZResult.Success(), null); } },
            { "Zinny://Session.request", (p, answer) => Impl.KGSession.Request((string)p["uri"], p["header"] as Dictionary<string, object>,
                p["body"] as Dictionary<string, object>, Convert.ToInt64(p["timeout"]),
                (result, response) => answer(result, new Dictionary<string, object> { { "response", response } })) },
        };

        public bool isAsyncSupported { get { return true; } }
        public string protocolVersion { get { return "1"; } }

        /// <summary>
        /// Online push messages from Midavex.Impl are wrapped as a Success answer with contents
        /// {"message": message} and go out through Deliver, so InterfaceBroker receives them like a
        /// native notification.
        /// </summary>
        public EditorInterfaceBroker()
        {
            Impl.KGSession.RegisterOnlinePushListener(message =>
                Deliver(InterfaceBroker.BuildAnswer(notiOnlinePush, 0, KGResultCode.Success, "", new Dictionary<string, object> { { "message", message } })));
        }

        /// <summary>
        /// The getter runs on the caller's thread, and its value, possibly null, is wrapped under
        /// "value", the key InterfaceBroker.RequestGet reads. The parsed parameters go unused by
        /// every getter, and an exception thrown by a getter leaves this method instead of becoming
        /// an answer.
        /// </summary>
        public string RequestSync(string request)
        {
            string uri;
            int txNo;
            Dictionary<string, object> parameters;
            Read(request, out uri, out txNo, out parameters);
            Func<object> getter;
            if (!getters.TryGetValue(uri, out getter))
                return NotSupported(uri, txNo);
            return InterfaceBroker.BuildAnswer(uri, txNo, KGResultCode.Success, "", new Dictionary<string, object> { { "value", getter() } });
        }

        public void RequestAsync(string request)
        {
            string uri;
            int txNo;
            Dictionary<string, object> parameters;
            Read(request, out uri, out txNo, out parameters);
            Action<Dictionary<string, object>, Action<NZResult, Dictionary<string, object>>> route;
            if (!requests.TryGetValue(uri, out route))
            {
                // A getter uri sent asynchronously is answered by running RequestSync on the same
                // request text, which parses it a second time. Any other unknown uri gets
                // NotSupported with the request's txNo, so the pending caller still receives an
                // answer.
                Deliver(getters.ContainsKey(uri) ? RequestSync(request) : NotSupported(uri, txNo));
                return;
            }
            // The route's code and description are copied into an answer with the request's uri
            // and txNo. Routes read parameters with the indexer, so a missing key such as "level"
            // throws KeyNotFoundException out of RequestAsync instead of producing an answer.
            route(parameters, (result, contents) => Deliver(InterfaceBroker.BuildAnswer(uri, txNo, result.code, result.description, contents)));
        }

        private static string NotSupported(string uri, int txNo)
        {
            KGDebug.Debug("InterfaceBroker::" + uri + " - not supported on this platform");
            // BuildAnswer turns the null contents into an empty object, so the caller still reads
            // a contents dictionary along with the NotSupported code.
            return InterfaceBroker.BuildAnswer(uri, txNo, KGResultCode.NotSupported, "Not Supported on Editor/Desktop.", null);
        }

        /// <summary>Hands the answer back on a later main-thread turn, as UnitySendMessage does.</summary>
        private static void Deliver(string answer)
        {
            // Without a KGAsyncManager the answer reaches NotifyResponse synchronously, still
            // inside RequestAsync. This works because InterfaceBroker.Send stores the pending
            // callback before it calls RequestAsync.
            if (KGAsyncManager.instance == null) InterfaceBroker.NotifyResponse(answer);
            else KGAsyncManager.instance.QueueOnMainThread(() => InterfaceBroker.NotifyResponse(answer));
        }

        /// <summary>
        /// InterfaceBroker.BuildRequest always writes uri, txNo and params, so a text lacking any
        /// of those keys throws KeyNotFoundException here. A null or non-object params becomes an
        /// empty dictionary, so routes never see null.
        /// </summary>
        private static void Read(string request, out string uri, out int txNo, out Dictionary<string, object> parameters)
        {
            var dict = KGJson.JsonToObject<Dictionary<string, object>>(request);
            uri = (string)dict["uri"];
            txNo = Convert.ToInt32(dict["txNo"]);
            parameters = (dict["params"] as Dictionary<string, object>) ?? new Dictionary<string, object>();
        }

        // The model as the native bridge gives it: parsed JSON, so nested models (a player's idpProfile) are dictionaries.
        private static Dictionary<string, object> AsDict(NZObject<string, object> model)
        {
            // Serializing and parsing again turns the model into plain dictionaries. A null model
            // gives a null value, which RequestGet turns into default(T).
            return model == null ? null : KGJson.JsonToObject<Dictionary<string, object>>(model.AsJson());
        }
    }
}
