using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json.Linq;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// The settings in TaConfiguration.json in the application's folder, read at each call.
    /// </summary>
    public class TaConfigurationFile
    {
        public static TaConfigurationFile Instance { get; } = new TaConfigurationFile();

        /// <summary>
        /// False when the file or the key is missing.
        /// </summary>
        public bool ReadBool(string key)
        {
            var path = Path.Combine(FileSystemUtils.BaseProviderDataSourcePath, "TaConfiguration.json");
            return File.Exists(path) && (JObject.Parse(File.ReadAllText(path))[key]?.Value<bool>() ?? false);
        }
    }
}
