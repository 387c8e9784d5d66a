/*
 * Creates one persistent GameObject that starts the SDK's services and survives scene loads.
 * Initialize adds the component, and Unity runs Awake during that call. Awake sets up logging from
 * the configuration asset before Firebase and the broker start, so their start-up can already log.
 * Each frame Update drains the main-thread queue, and native replies arrive through OnResponse.
 */
using System;
using MidaVex.Core.Unity;
using MidaVex.Core.Unity.InterfaceBroker;
using UnityEngine;

namespace MidaVex.Core
{
    // The SDK's GameObject: starts logging, Firebase and the broker, pumps the main-thread queue
    // and receives the native side's answers (SendMessage / UnitySendMessage "OnResponse").
    internal sealed class SdkGameObject : MonoBehaviour
    {
        private static readonly string TAG = "SdkGameObject";
        private static SdkGameObject instance;
        private static Configuration config;

        public static Configuration Config
        {
            get
            {
                // Loaded from Resources once and cached; if the asset is missing, a new instance
                // holding the class's default values is used, and later calls get that same
                // object.
                if (config == null)
                    config = Resources.Load<Configuration>("Configuration") ?? ScriptableObject.CreateInstance<Configuration>();
                return config;
            }
        }

        public static void Initialize()
        {
            if (instance != null)
                return;

            var gameObject = new GameObject("SdkGameObject");
            DontDestroyOnLoad(gameObject);
            instance = gameObject.AddComponent<SdkGameObject>();
        }

        void Awake()
        {
            // The conversion goes by member name, so Configuration.LogLevel and GameLog.LogLevel
            // need matching names; Enum.Parse throws for a name that GameLog.LogLevel lacks.
            var logLevel = (GameLog.LogLevel)Enum.Parse(typeof(GameLog.LogLevel), Config.core.logLevel.ToString());
            GameLog.Initialize(Application.isEditor, logLevel, (level, msg, metadata) =>
            {
                if (level >= GameLog.LogLevel.Error) UnityEngine.Debug.LogError(msg);
                else if (level == GameLog.LogLevel.Warning) UnityEngine.Debug.LogWarning(msg);
                else UnityEngine.Debug.Log(msg);
            });
            GameLog.Debug(TAG, "Awake");
            FirebaseAppService.Initialize();
            FirebaseCrashlyticsService.Initialize();
            BrokerManager.Initialize();
        }

        void Update()
        {
            AsyncManager.Instance.FlushQueuedActions();
        }

        public void OnResponse(string response)
        {
            BrokerManager.OnResponse(response);
        }
    }
}
