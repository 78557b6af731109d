namespace Nokia.SpamFilter.UI
{
    /// <summary>
    /// Decides the features from the filtering service's interface version: interface 1.0 is what
    /// this app needs.
    /// </summary>
    public static class SpamFilterFeatureManager
    {
        private const int RequiredMajor = 1;
        private const int RequiredMinor = 0;

        public static bool IsFeatureSupported(SpamFilterFeature feature)
        {
            RpcInterfaceVersion version = GetVersion();

            // Dependency means the service is older than this app needs, so MainPage asks for an
            // update.
            if (feature == SpamFilterFeature.Dependency)
            {
                return !version.IsAtLeast(RequiredMajor, RequiredMinor);
            }

            // Every feature comes with the interface version this app needs; the China-only
            // parts are decided by the pages themselves (AppData.IsChinaVariant).
            return version.IsAtLeast(RequiredMajor, RequiredMinor);
        }

        /// <summary>
        /// A service that cannot be reached (AppData.RpcClient throws) counts as version 0.0.
        /// </summary>
        private static RpcInterfaceVersion GetVersion()
        {
            try
            {
                return AppData.GetRpcInterfaceVersion();
            }
            catch
            {
                return new RpcInterfaceVersion();
            }
        }
    }
}
