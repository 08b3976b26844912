/*
 * Tests of NVMEHelper's drive lookup, with log4net writing into a memory appender so that logged
 * messages can be checked. Each test's folder holds a devices file listing one drive with a
 * tab-separated model and serial, named by NVME_DEVICES. OsVersion writes a WMI repository holding
 * only the Windows version.
 */
using IXVEVO.TouchpointAnalyticsClient.Providers.DiskPhysical;
using log4net.Appender;
using log4net.Config;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    public class NVMEHelperTests : IDisposable
    {
        private const string Drive = @"\\.\PHYSICALDRIVE0";
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly MemoryAppender log = new MemoryAppender();
        private readonly NVMEHelper helper = new NVMEHelper();

        public NVMEHelperTests()
        {
            BasicConfigurator.Configure(log);
            File.WriteAllText(Path.Combine(folder, "devices"), Drive + "\tNVMe model\tNVMe-SN\n");
            Environment.SetEnvironmentVariable("NVME_DEVICES", Path.Combine(folder, "devices"));
        }

        public void Dispose()
        {
            log4net.LogManager.ResetConfiguration();
            Environment.SetEnvironmentVariable("NVME_DEVICES", null);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            Directory.Delete(folder, true);
        }

        private bool Logged(string text)
        {
            // PopAllEvents also empties the appender, so each check sees only what was logged
            // since the last one.
            return log.PopAllEvents().Any(entry => entry.RenderedMessage.Contains(text));
        }

        private void OsVersion(string version)
        {
            File.WriteAllText(Path.Combine(folder, "wmi.json"), "{\"Win32_OperatingSystem\": [{\"Version\": \"" + version + "\"}]}");
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(folder, "wmi.json"));
        }

        [Fact]
        public void LookupSkipsOlderWindowsAndRefusesTheUnsignedLibrary()
        {
            OsVersion("6.3.9600");
            // 6.3.9600 is below Windows 10, so the lookup gives DRIVEFOUND 0 and logs why.
            Assert.Equal(0, helper.GetNVMEData(Drive).DRIVEFOUND);
            Assert.True(Logged("lower version than Windows 10"));

            OsVersion("10.0.19045");
            // On 10.0.19045 the lookup reaches the library's signature check, which fails, so it
            // still gives 0.
            Assert.Equal(0, helper.GetNVMEData(Drive).DRIVEFOUND);
            Assert.True(Logged("NVMEHealthInfox64.dll is not Signned"));
        }

        [Fact]
        public void NativeCallBehindTheSignatureCheckFillsTheListedDrive()
        {
            // Reflection reaches the private path and native-call methods, so the listed drive is
            // read without the signature check; the second argument slot is read back after the
            // call.
            var dllPath = typeof(NVMEHelper).GetMethod("GetNVMEHealthInfoDllPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helper, null);
            var arguments = new object[] { Drive, null, dllPath };
            var nvmeHealth = (NVMEHealth)typeof(NVMEHelper).GetMethod("GetNVMEDriverData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helper, arguments);

            // The drive in the devices file comes back found, with its model and serial, and the
            // read-back slot stays null.
            Assert.Equal(new object[] { 1, "NVMe model", "NVMe-SN", null }, new object[] { nvmeHealth.DRIVEFOUND, nvmeHealth.MN, nvmeHealth.SN, arguments[1] });
        }
    }
}
