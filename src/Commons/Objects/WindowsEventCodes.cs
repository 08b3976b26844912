namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// Event ids written to the Application event log.
    /// </summary>
    public enum WindowsEventCodes
    {
        ProvLastGoodDiskPhysical = 1,
        ProvFailedCollectingValuesFromWmi,
        ProvErrorIterateValuesFromWmi,
        ProvCouldNotParseDiskPhysical,
        ProvDiskPhysicalDigitalSignatureNotSigned,
        ProvGetNvmeInfoThrowsException
    }
}
