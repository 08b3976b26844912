/*
 * Reads NVMe identity and health data for one drive through a native library loaded at run time.
 * GetNVMEData runs its steps in order: a Windows version check via WMI, locating the
 * architecture-specific NVMEHealthInfo DLL, verifying its signature against a stored value, then
 * loading it, calling the exported GetNvmeInfo to fill an NVMEHealth struct, and freeing it. If
 * any step stops early, the caller gets a default struct with DRIVEFOUND 0, which the disk
 * provider treats as no NVMe data.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.DiskPhysical
{
    /// <summary>
    /// Sequential layout marshals the fields in declaration order, so field order, 4-byte integers
    /// and the fixed 50- and 80-character inline buffers must match what GetNvmeInfo writes. The
    /// provider reads only DRIVEFOUND, SN and MN.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NVMEHealth
    {
        [MarshalAs(UnmanagedType.I4)]
        public int DRIVEFOUND;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string SN;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string MN;

        [MarshalAs(UnmanagedType.I4)]
        public int VID;

        [MarshalAs(UnmanagedType.I4)]
        public int SSVID;

        [MarshalAs(UnmanagedType.I4)]
        public int WCTEMP;

        [MarshalAs(UnmanagedType.I4)]
        public int CCTEMP;

        [MarshalAs(UnmanagedType.I4)]
        public int TEMPISSUE;

        [MarshalAs(UnmanagedType.I4)]
        public int SpareSpace;

        [MarshalAs(UnmanagedType.I4)]
        public int TEMPERATURETHRESHOLD;

        [MarshalAs(UnmanagedType.I4)]
        public int RELIABILITY;

        [MarshalAs(UnmanagedType.I4)]
        public int READONLY;

        [MarshalAs(UnmanagedType.I4)]
        public int VOLATILEMEMORYBACKUPDEVICEFAILED;

        [MarshalAs(UnmanagedType.I4)]
        public int CAPACITYREMAINING;

        [MarshalAs(UnmanagedType.I4)]
        public int CAPACITYTHRESHOLD;

        [MarshalAs(UnmanagedType.I4)]
        public int PERCENTAGEUSED;

        [MarshalAs(UnmanagedType.I4)]
        public int DATAUNITREAD;

        [MarshalAs(UnmanagedType.I4)]
        public int DATAUNITWRITTEN;

        [MarshalAs(UnmanagedType.I4)]
        public int HOSTREAD;

        [MarshalAs(UnmanagedType.I4)]
        public int HOSTWRITE;

        [MarshalAs(UnmanagedType.I4)]
        public int CONTROLLERBUSYTIME;

        [MarshalAs(UnmanagedType.I4)]
        public int POWERCYCLE;

        [MarshalAs(UnmanagedType.I4)]
        public int POWERONHOURS;

        [MarshalAs(UnmanagedType.I4)]
        public int UNSAFESHUTDOWNS;

        [MarshalAs(UnmanagedType.I4)]
        public int MEDIAERRORS;

        [MarshalAs(UnmanagedType.I4)]
        public int ERRORINFOLOGENTRYCOUNT;

        [MarshalAs(UnmanagedType.I4)]
        public int WARNINGCOMPOSITETEMPERATURETIME;

        [MarshalAs(UnmanagedType.I4)]
        public int CRITICALCOMPOSITETEMPERATURETIME;
    }

    public class NVMEHelper
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// The exported function uses cdecl: it takes a drive name, returns an error BSTR through
        /// the out parameter, and fills the struct by reference. Its own BSTR return value is
        /// discarded.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private delegate string GetNvmeInfo(
            string driveName, [MarshalAs(UnmanagedType.BStr)] out string error, ref NVMEHealth nvmeHealth);

        private const string _DriveTypeNVMe = "NVMe";
        /// <summary>
        /// Passed to SecurityUtils.VerifyFileSignature, and the DLL is loaded only if the check
        /// succeeds.
        /// </summary>
        private const string thumbprintDigitalSignature = "s+xVuPmY5VsNWS51m3Y/WS4k1NvLefTTEsiQkAuoBQZbOGqVYtPyVpO3MnM8aP9pjwnWFEB9OYJUsWEbWbF2Cw==";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(NVMEHelper));

        /// <summary>
        /// The type name has no "Provider" in it, so this yields "NVMEHelper", which is passed to
        /// the event log writer when the native call throws.
        /// </summary>
        internal static string ProviderName { get { return typeof(NVMEHelper).Name.Replace("Provider", string.Empty); } }

        public string DriveTypeNVMe { get { return _DriveTypeNVMe; } }

        private string BaseProviderDataSourcePath
        {
            get { return FileSystemUtils.BaseProviderDataSourcePath; }
        }

        private string ProviderDataSourceFolder { get {
                return $@"{BaseProviderDataSourcePath}\Provider Data Sources\NVME";
            }
        }

        /// <summary>
        /// Runs a WMI query on every access, and the last Version row wins. The regex looks for a
        /// "1", any digit and a dot anywhere, so "10.0.19045" passes while "6.3.9600" and an empty
        /// string fail.
        /// </summary>
        private bool IsOsWindows10OrHigher
        {
            get {
                var devOS = string.Empty;
                var wmiQueryResult = new ProviderDataQuery(@"SELECT Version FROM Win32_OperatingSystem");
                while (wmiQueryResult.MoveNext())
                {
                    devOS = wmiQueryResult.ReadString("Version");
                }
                var containsOSWindow10Regex = new Regex("[1][0-9][.]");
                if (containsOSWindow10Regex.Match(devOS).Success)
                {
                   LOG.Debug($"Device OS OSDescription \"{devOS}\"");
                    return true;
                }
                else
                {
                    LOG.Debug($"Device OS OSDescription \"{devOS}\"");
                    return false;
                }
            }
        }

        /// <summary>
        /// Both outcomes are logged at debug level with the file name and folder, and only true
        /// lets GetNVMEData load the DLL.
        /// </summary>
        private bool ExecutableIsSigned(string nvmeHealthInfoDllPath)
        {
            var checkSignature = string.Empty;
            var nvmeHealthInfoDllFileInfo = new FileInfo(nvmeHealthInfoDllPath);
            var isSigned = SecurityUtils.VerifyFileSignature(nvmeHealthInfoDllFileInfo, thumbprintDigitalSignature);
            if (!isSigned)
            {
                checkSignature = $"{nvmeHealthInfoDllFileInfo.Name} is not Signned found at \"{nvmeHealthInfoDllFileInfo.DirectoryName}\".";
                LOG.Debug(checkSignature);
                return isSigned;
            }
            checkSignature = $"{nvmeHealthInfoDllFileInfo.Name} is Signned Successfully found at \"{nvmeHealthInfoDllFileInfo.DirectoryName}\".";
            LOG.Debug(checkSignature);
            return isSigned;
        }

        private string GetNVMEHealthInfoDllPath()
        {  //get the dll path
            string path = string.Empty;
            // The choice follows the operating system's bitness: a 64-bit OS gives
            // NVME\x64\NVMEHealthInfox64.dll, and any other gives
            // NVME\Win32\NVMEHealthInfoWin32.dll.
            var arch = Environment.Is64BitOperatingSystem ? "x64" : "Win32";
            string dllName = "\\NVMEHealthInfo" + arch + ".dll";
            var dllParentFolder = ProviderDataSourceFolder + "\\" + arch;
            // Returns an empty string when the folder or file is missing or the check throws, and
            // GetNVMEData then skips NVMe.
            try
            {
                if (Directory.Exists(dllParentFolder))
                {
                    string nvmeHealthInfoFilePath = dllParentFolder + dllName;
                    if (File.Exists(nvmeHealthInfoFilePath))
                    {
                        LOG.Debug($"{dllName} found at path {nvmeHealthInfoFilePath} ");
                        path = nvmeHealthInfoFilePath;
                    }
                    else
                    {
                        LOG.Debug($"No {dllName} found at path {nvmeHealthInfoFilePath} ");
                    }
                }
                else
                {
                    LOG.Debug("No Folder found at path : " + dllParentFolder);
                }
            }
            catch (Exception e)
            {
                LOG.Error("Error while fetching " + dllParentFolder + dllName + " Path : " + e.Message, e);
            }
            return path;
        }

        private NVMEHealth GetNVMEDriverData(string driveName, out string errorString, string nvmeHealthInfoDllPath)
        {
            NVMEHealth nvmeHealth = default(NVMEHealth);
            string error = string.Empty;
            try
            {
                // The library is loaded for this one call and freed right after it.
                IntPtr dllHandle = LoadLibrary(nvmeHealthInfoDllPath);

                if (dllHandle != IntPtr.Zero)
                {
                    LOG.Debug($"Dll loaded successfully at path {nvmeHealthInfoDllPath} ");
                    IntPtr ptr = GetProcAddress(dllHandle, "GetNvmeInfo");
                    GetNvmeInfo getNvmeInfo =
                        Marshal.GetDelegateForFunctionPointer<GetNvmeInfo>(ptr);

                    // Fills nvmeHealth in place and sets error from the out BSTR.
                    getNvmeInfo(driveName, out error, ref nvmeHealth);

                    var freeLibraryFunctionResult = FreeLibrary(dllHandle);

                    LOG.Debug("Free Libarry function retuned " + freeLibraryFunctionResult);
                }
                else
                {
                    LOG.Debug($"Dll not loaded successfully at path {nvmeHealthInfoDllPath} ");
                }
            }
            catch(Exception e)
            {
                // The exception goes to the log and the Windows event log, and the struct is still
                // returned for the caller to test DRIVEFOUND.
                LOG.Error(e.Message);
                EventLogUtils.WriteEntryInEvents(e.Message, EventLogEntryType.Information, WindowsEventCodes.ProvGetNvmeInfoThrowsException, ProviderName, EventLogEntryType.Error);
            }
            // Stays empty if the library failed to load or the call threw before setting it.
            errorString = error;
            return nvmeHealth;
        }


        public NVMEHealth GetNVMEData(string driveRelativePath)
        {
            NVMEHealth nvmeHealth = default(NVMEHealth);
            // A blank drive path skips the lookup just as an older OS does, and it also writes the
            // version debug message below.
            if (IsOsWindows10OrHigher && !string.IsNullOrWhiteSpace(driveRelativePath))
            {
                var dllPath = GetNVMEHealthInfoDllPath();
                if (string.IsNullOrEmpty(dllPath))
                {
                    return nvmeHealth;
                }

                if (!ExecutableIsSigned(dllPath))
                {
                    return nvmeHealth;
                }

                // Now dll is on right place with right sigantures execute the health data

                nvmeHealth = GetNVMEDriverData(driveRelativePath, out string error, dllPath);
                if (!string.IsNullOrWhiteSpace(error))
                {
                    LOG.Warn(error);
                }
                // Any other DRIVEFOUND value falls through to the info log. The same struct is
                // returned, but the provider then ignores its SN and MN.
                if (nvmeHealth.DRIVEFOUND == 1)
                {
                    return nvmeHealth;
                }

                LOG.Info("No NVME Data found.");
            }
            else
            {
                LOG.Debug("Device has lower version than Windows 10");
            }
            return nvmeHealth;
        }
    }
}
