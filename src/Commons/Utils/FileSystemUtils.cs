using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class FileSystemUtils
    {
        /// <summary>
        /// The application's folder, under which the provider data sources lie.
        /// </summary>
        public static string BaseProviderDataSourcePath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
