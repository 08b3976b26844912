/*
 * xUnit tests of DiskPhysicalProvider's collect cycle. Each test writes a WMI repository and SMART
 * entries as JSON into its own temporary folder and points environment variables at them. It then
 * runs CollectNewDataClasses against a state file in that folder and checks what the collector
 * received and what the state file holds. Collects within one test build on each other, since each
 * sees the state the one before it wrote. These settings are process-wide environment variables
 * plus TaConfiguration.json in the application folder, so parallel runs are turned off and Dispose
 * clears the variables.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.DiskPhysical;
using IXVEVO.TouchpointAnalyticsClient.Providers.DiskPhysical;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class DiskPhysicalProviderTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance per test, so each test gets a fresh random folder and shares no
        /// files.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly ProviderStateFile stateFile;

        public DiskPhysicalProviderTests()
        {
            stateFile = new ProviderStateFile(Path.Combine(folder, "state.json"));
        }

        public void Dispose()
        {
            // Clearing the variables keeps one test's files from reaching the next, and deleting
            // the folder also removes the state file.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            Environment.SetEnvironmentVariable("SMART_ATTRIBUTES", null);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The client program's part, behind the signature check that refuses the unsigned stand-in.
        /// </summary>
        private class SignedDiskPhysicalProvider : DiskPhysicalProvider
        {
            protected override bool ExecutableIsSigned() { return true; }
        }

        private class Collector : IDataClassCollector
        {
            public readonly List<DiskPhysicalDataClass> Records = new List<DiskPhysicalDataClass>();

            /// <summary>
            /// The cast makes a test fail at once if any other record type is handed on.
            /// </summary>
            public void Collect(DataClass dataClass) { Records.Add((DiskPhysicalDataClass)dataClass); }
        }

        /// <summary>
        /// Builds one Win32_DiskDrive instance in which only the index and interface type vary, so
        /// two calls with the same arguments give equal disks.
        /// </summary>
        private static object Disk(int index, string interfaceType = "IDE")
        {
            return new { Name = @"\\.\PHYSICALDRIVE" + index, DeviceID = @"\\.\PHYSICALDRIVE" + index, Index = index, Model = "WMI model " + index, Size = 500107862016, SerialNumber = "WMI-SN-" + index, FirmwareRevision = "FW" + index, InterfaceType = interfaceType, Status = "OK", Partitions = 2 };
        }

        private string Write(string name, object content)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, JsonConvert.SerializeObject(content));
            return path;
        }

        private List<DiskPhysicalDataClass> Collect(DiskPhysicalProvider provider, params object[] disks)
        {
            // Every collect rewrites the repository with OS version 10.0.19045 and the disks
            // given.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Write("wmi.json", new { Win32_OperatingSystem = new[] { new { Version = "10.0.19045" } }, Win32_DiskDrive = disks }));
            var collector = new Collector();
            provider.CollectNewDataClasses(stateFile, collector);
            return collector.Records;
        }

        private void Smart(params object[] attributes)
        {
            // The entries stay in force for later collects in the test until this is called again.
            Environment.SetEnvironmentVariable("SMART_ATTRIBUTES", Write("smart.json", attributes));
        }

        [Fact]
        public void UnsignedSmartToolStopsTheCollect()
        {
            // With the unsigned tool nothing is handed on and the state file is never written, so
            // it still reads as empty.
            Assert.Empty(Collect(new DiskPhysicalProvider(), Disk(0)));
            Assert.Equal(string.Empty, stateFile.ReadFile());
        }

        [Fact]
        public void CollectHandsOnNewDisksOnceAndGoneDisksAsNotDetected()
        {
            // Only disk 0 gets SMART values, so disk 1 keeps its WMI values and an empty type.
            Smart(new { Index = 0, DriveSerialNumber = "SMART-SN", DriveFirmwareRevision = "SMART-FW", DriveModel = "SMART model", InterfaceType = "NVMe", DriveType = "SSD" });
            var provider = new SignedDiskPhysicalProvider();

            var first = Collect(provider, Disk(0), Disk(1));
            // Against the empty state both disks are new, so both are handed on in WMI order.
            Assert.Equal(new[] { @"\\.\PHYSICALDRIVE0", @"\\.\PHYSICALDRIVE1" }, first.Select(disk => disk.Name));
            Assert.All(first, disk => Assert.Equal("detected", disk.Detected));
            // 500107862016 bytes divided by 1048576 is 476940 with 24576 bytes left over, so the
            // record holds the size in whole mebibytes.
            Assert.All(first, disk => Assert.Equal(476940, disk.Size));
            Assert.Equal(new[] { "SMART-SN", "SMART-FW", "SMART model", "NVMe", "SSD" }, new[] { first[0].DriveSN, first[0].FirmwareRevision, first[0].Model, first[0].InterfaceType, first[0].Type });
            Assert.Equal(new[] { "WMI-SN-1", "FW1", "WMI model 1", "IDE", "" }, new[] { first[1].DriveSN, first[1].FirmwareRevision, first[1].Model, first[1].InterfaceType, first[1].Type });
            Assert.Equal(2, JsonConvert.DeserializeObject<List<DiskPhysicalDataClass>>(stateFile.ReadFile()).Count);

            // Same disks and same SMART values mean every record equals a stored one, so nothing
            // is handed on.
            Assert.Empty(Collect(provider, Disk(0), Disk(1)));

            // Disk 1 is gone, so its stored record comes back once, marked not detected and
            // stamped later than its first collect, while disk 0 still equals its stored record.
            var gone = Assert.Single(Collect(provider, Disk(0)));
            Assert.Equal(new[] { @"\\.\PHYSICALDRIVE1", "not detected" }, new[] { gone.Name, gone.Detected });
            Assert.True(gone.DateTime > first[1].DateTime);
            // The state now holds only disk 0, so the gone disk is not reported a second time.
            Assert.Empty(Collect(provider, Disk(0)));
        }

        [Fact]
        public void EmptySmartValuesAndTheFakeDataSettingFallBackToEarlierValues()
        {
            var provider = new SignedDiskPhysicalProvider();
            Smart(new { Index = 0, InterfaceType = "SATA", DriveType = "HDD" });
            Collect(provider, Disk(0));

            // The empty serial falls back to WMI's, and the missing interface keeps the stored
            // SATA rather than WMI's SCSI. The new SSD type replaces HDD, which makes the record
            // differ and be handed on.
            Smart(new { Index = 0, DriveSerialNumber = "", DriveType = "SSD" });
            var changed = Assert.Single(Collect(provider, Disk(0, "SCSI")));
            Assert.Equal(new[] { "WMI-SN-0", "SATA", "SSD" }, new[] { changed.DriveSN, changed.InterfaceType, changed.Type });

            // The file must already exist for ReadAllText, and finally restores its text for other
            // tests.
            var settings = Path.Combine(FileSystemUtils.BaseProviderDataSourcePath, "TaConfiguration.json");
            var original = File.ReadAllText(settings);
            try
            {
                // With diskPhysicalFakeData true, new SMART and WMI values hand nothing on, as if
                // the earlier values still held.
                File.WriteAllText(settings, "{\"diskPhysicalFakeData\": true}");
                Smart(new { Index = 0, InterfaceType = "NVMe", DriveType = "HDD" });
                Assert.Empty(Collect(provider, Disk(0, "IDE")));
            }
            finally
            {
                File.WriteAllText(settings, original);
            }

            // Disk 1 first stores NVMe and HDD, and when its SMART entry then goes empty the
            // stored values stand, so nothing changes.
            Smart(new { Index = 0 }, new { Index = 1, InterfaceType = "NVMe", DriveType = "HDD" });
            Collect(provider, Disk(0), Disk(1));
            Smart(new { Index = 0 }, new { Index = 1 });
            Assert.Empty(Collect(provider, Disk(0), Disk(1)));
        }

        [Fact]
        public void FailingWmiLeavesTheStateAsItIs()
        {
            // The WMI file is missing, so the query throws, and the provider hands nothing on and
            // leaves this state as written.
            stateFile.WriteFile("[]");
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(folder, "missing.json"));
            var collector = new Collector();
            new SignedDiskPhysicalProvider().CollectNewDataClasses(stateFile, collector);
            Assert.Empty(collector.Records);
            Assert.Equal("[]", stateFile.ReadFile());
        }

        [Fact]
        public void FailingSmartToolLeavesTheWmiValues()
        {
            var provider = new SignedDiskPhysicalProvider();
            Smart(new { Index = 0, DriveModel = "SMART model" });
            Collect(provider, Disk(0));

            // A missing file makes the SMART step fail, so the model returns to WMI's value, which
            // differs from the stored SMART model and is handed on.
            Environment.SetEnvironmentVariable("SMART_ATTRIBUTES", Path.Combine(folder, "missing.json"));
            Assert.Equal("WMI model 0", Assert.Single(Collect(provider, Disk(0))).Model);
        }
    }
}
