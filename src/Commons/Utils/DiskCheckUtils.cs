using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Runs the SMART tool ETD_GetSMART.exe and reads what it writes.
    /// </summary>
    public static class DiskCheckUtils
    {
        private const string ExecutableName = "ETD_GetSMART.exe";
        private const string thumbprintDigitalSignature = "s+xVuPmY5VsNWS51m3Y/WS4k1NvLefTTEsiQkAuoBQZbOGqVYtPyVpO3MnM8aP9pjwnWFEB9OYJUsWEbWbF2Cw==";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DiskCheckUtils));

        public static bool ExecutableIsSigned(string folder)
        {
            return SecurityUtils.VerifyFileSignature(new FileInfo(Path.Combine(folder, ExecutableName)), thumbprintDigitalSignature);
        }

        /// <summary>
        /// Runs the tool from sourceFolder so that it writes SmartAttributes.json into
        /// diskCheckFolder, and reads that file keyed by Index. Empty when anything fails; an earlier
        /// run's file is removed first, so that it is never read in its place.
        /// </summary>
        public static Dictionary<int, SmartDiskAttributes> LoadDiskAttributes(string diskCheckFolder, string sourceFolder)
        {
            var attributesFile = Path.Combine(diskCheckFolder, "SmartAttributes.json");
            try
            {
                File.Delete(attributesFile);
                using (var process = Process.Start(new ProcessStartInfo(Path.Combine(sourceFolder, ExecutableName), $"\"{diskCheckFolder}\"") { UseShellExecute = false }))
                {
                    process.WaitForExit();
                }
                return JsonConvert.DeserializeObject<List<SmartDiskAttributes>>(File.ReadAllText(attributesFile)).ToDictionary(attributes => attributes.Index);
            }
            catch (Exception e)
            {
                LOG.Error("Could not load the SMART attributes: " + e.Message, e);
                return new Dictionary<int, SmartDiskAttributes>();
            }
        }
    }
}
