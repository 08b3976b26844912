using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// Base of every provider: the client program calls CollectNewDataClasses with the provider's
    /// state file and the collector that takes the new records.
    /// </summary>
    public abstract class Provider
    {
        public abstract string Name { get; }

        public abstract Type DataClassType { get; }

        public abstract WindowsEventCodes DefaultErrorCode { get; }

        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector);

        /// <summary>
        /// Hands on each current record that no stored record equals, and once each stored record
        /// whose ID is gone, as "not detected". The current list then becomes the stored state.
        /// </summary>
        protected void MergeAndCollectDataclasses<T>(List<T> currentDataClasses, ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector) where T : DataClass
        {
            var storedDataClasses = JsonConvert.DeserializeObject<List<T>>(providerStateFile.ReadFile()) ?? new List<T>();
            foreach (var dataClass in currentDataClasses.Where(current => !storedDataClasses.Contains(current)))
            {
                dataClassCollector.Collect(dataClass);
            }

            var currentIds = currentDataClasses.OfType<IDetectable>().Select(current => current.ID).ToList();
            foreach (var stored in storedDataClasses.Where(stored => stored is IDetectable && !currentIds.Contains(((IDetectable)stored).ID)))
            {
                ((IDetectable)stored).Detected = "not detected";
                stored.DateTime = DateTime.Now;
                dataClassCollector.Collect(stored);
            }

            providerStateFile.WriteFile(JsonConvert.SerializeObject(currentDataClasses));
        }

        protected void LogWindowsEventError(string message, WindowsEventCodes code)
        {
            EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Error, code, Name, EventLogEntryType.Error);
        }

        protected void LogWindowsEventWarning(string message, WindowsEventCodes code)
        {
            EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, code, Name, EventLogEntryType.Warning);
        }

        /// <summary>
        /// Where the files shipped for a provider lie, for example &lt;base&gt;\Provider Data Sources\DiskCheck.
        /// </summary>
        protected string SharedProviderDataSourceFolder(string name)
        {
            return Path.Combine(FileSystemUtils.BaseProviderDataSourcePath, "Provider Data Sources", name);
        }

        /// <summary>
        /// A writable folder for what a provider's tools write, created when missing.
        /// </summary>
        protected string AdditionalSharedDataFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(FileSystemUtils.BaseProviderDataSourcePath, "Additional Shared Data", name)).FullName;
        }
    }
}
