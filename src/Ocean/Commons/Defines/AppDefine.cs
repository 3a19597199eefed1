namespace Ocean.Commons.Defines
{
    public static class AppDefine
    {
        /// <summary>Name of the bridge service; its process is BridgeServiceName + ".exe".</summary>
        public static readonly string BridgeServiceName = "BridgeService";
        /// <summary>File name of the downloaded launcher starter (self-update).</summary>
        public static readonly string StarterAppName = "LauncherStarter";
    }
}
