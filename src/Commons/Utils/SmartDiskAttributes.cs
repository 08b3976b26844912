namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// One disk's entry in the SmartAttributes.json that ETD_GetSMART.exe writes.
    /// </summary>
    public class SmartDiskAttributes
    {
        public int Index { get; set; }

        public string DriveSerialNumber { get; set; }

        public string DriveFirmwareRevision { get; set; }

        public string DriveModel { get; set; }

        public string InterfaceType { get; set; }

        public string DriveType { get; set; }
    }
}
