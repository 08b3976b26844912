using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// The stored records of one provider, as JSON text in one file.
    /// </summary>
    public class ProviderStateFile
    {
        private readonly string path;

        public ProviderStateFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Empty when there is no file yet.
        /// </summary>
        public string ReadFile()
        {
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public void WriteFile(string text)
        {
            File.WriteAllText(path, text);
        }
    }
}
