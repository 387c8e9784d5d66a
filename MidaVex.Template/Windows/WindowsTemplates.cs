namespace MidaVex.Template.Windows
{
    /// <summary>midavex_sdk_windows_configuration.xml next to the Windows SDK: the same settings as the Android configuration file.</summary>
    public partial class AssetConfiguration
    {
        public string appGroupId = string.Empty;
        public string appId = string.Empty;
        public string appSecret = string.Empty;
        public string appVersion = string.Empty;
        public string market = string.Empty;
        public string logLevel = string.Empty;
        public string serverType = string.Empty;

        public virtual string TransformText() =>
            Android.AssetConfiguration.Write(appGroupId, appId, appSecret, appVersion, market, logLevel, serverType);
    }
}
