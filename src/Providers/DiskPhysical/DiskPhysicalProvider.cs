/*
 * Builds one record per physical disk and passes the list to the base provider's merge step, along
 * with the state file and collector. Nothing runs unless the DiskCheck executable passes signature
 * validation. Each Win32_DiskDrive row is read next, using NVMEHelper's model and serial when the
 * native lookup reports the drive. A second pass overlays SMART attributes matched by disk Index;
 * for those disks, InterfaceType and Type come from SMART or else from the newest stored record.
 * If the WMI query fails to run or to iterate, the method returns before merging.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.DiskPhysical;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.DiskPhysical
{
    public class DiskPhysicalProvider : Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DiskPhysicalProvider));

        public override string Name { get { return "DiskPhysical"; } }

        public override Type DataClassType { get { return typeof(DiskPhysicalDataClass); } }

        public override WindowsEventCodes DefaultErrorCode { get { return WindowsEventCodes.ProvLastGoodDiskPhysical; } }
        
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, Commons.Interfaces.IDataClassCollector dataClassCollector)
        {
            // The failure is already logged inside ExecutableIsSigned, so this branch just stops.
            if (!ExecutableIsSigned())
            {
                return;
            }

            ProviderDataQuery wmiQueryResult;

            try
            {
                wmiQueryResult = GetWmiQueryResult();
            }
            catch (Exception ex)
            {
                string message = "Error while fetching values from WMI: " + ex.Message;
                LOG.Warn(message, ex);
                LogWindowsEventError(message + ex.Message, WindowsEventCodes.ProvFailedCollectingValuesFromWmi);
                return;
            }

            List<DiskPhysicalDataClass> currentDiskPhysicals = new List<DiskPhysicalDataClass>();
            try
            {
                // A row that throws while being read is logged and skipped, and the other disks
                // still go through. An exception from MoveNext itself reaches the outer catch and
                // abandons the whole run.
                while (wmiQueryResult.MoveNext())
                {
                    DiskPhysicalDataClass diskPhysical =new DiskPhysicalDataClass();
                    diskPhysical.Detected = "detected";
                    try
                    {
                        // Each disk gets a new helper, and each GetNVMEData call repeats the OS
                        // check, the DLL lookup, the signature check and the library load. A
                        // default result has DRIVEFOUND 0, so the WMI values are used.
                        var nVMEHelper = new  NVMEHelper();
                        NVMEHealth nvmeData = nVMEHelper.GetNVMEData(wmiQueryResult.ReadString("DeviceID"));

                        diskPhysical.Name = wmiQueryResult.ReadString("Name");
                        diskPhysical.Manufacturer = wmiQueryResult.ReadString("Manufacturer");
                        // NVMe values are used only when DRIVEFOUND is exactly 1, and the same
                        // test also chooses DriveSN and Type.
                        diskPhysical.Model = nvmeData.DRIVEFOUND == 1 ? nvmeData.MN : wmiQueryResult.ReadString("Model");
                        // Integer division means 1,073,741,824 bytes gives 1024, while 1,500,000
                        // bytes gives 1 (1464 after the first division).
                        diskPhysical.Size = wmiQueryResult.ReadLong("Size") / 1024 / 1024; // MB
                        diskPhysical.DriveSN = nvmeData.DRIVEFOUND == 1 ? nvmeData.SN : wmiQueryResult.ReadString("SerialNumber");
                        diskPhysical.Index = wmiQueryResult.ReadInt("Index");
                        diskPhysical.FirmwareRevision = wmiQueryResult.ReadString("FirmwareRevision");
                        diskPhysical.Type = nvmeData.DRIVEFOUND == 1 ? nVMEHelper.DriveTypeNVMe : string.Empty;
                        diskPhysical.InterfaceType = wmiQueryResult.ReadString("InterfaceType");
                        diskPhysical.DriveStatus = wmiQueryResult.ReadString("Status");
                        diskPhysical.Partitions = wmiQueryResult.ReadInt("Partitions");
                        diskPhysical.SectorsPerTrack = wmiQueryResult.ReadInt("SectorsPerTrack");
                        diskPhysical.TotalCylinders = wmiQueryResult.ReadLong("TotalCylinders");
                        diskPhysical.TotalHeads = wmiQueryResult.ReadInt("TotalHeads");
                        diskPhysical.TotalSectors = wmiQueryResult.ReadLong("TotalSectors");
                        diskPhysical.TotalTracks = wmiQueryResult.ReadLong("TotalTracks");
                        diskPhysical.TracksPerCylinder = wmiQueryResult.ReadInt("TracksPerCylinder");
                        diskPhysical.DateTime = DateTime.Now;

                        currentDiskPhysicals.Add(diskPhysical);
                    }
                    catch (Exception ex)
                    {
                        LOG.Warn("Could not parse DiskPhysical", ex);
                        LogWindowsEventWarning("Could not parse DiskPhysical" + ex.Message,WindowsEventCodes.ProvCouldNotParseDiskPhysical);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "Error while iterating values from WMI: " + ex.Message;
                LOG.Warn(message, ex);
                LogWindowsEventWarning(message + ex.Message, WindowsEventCodes.ProvErrorIterateValuesFromWmi);
                return;
            }
            // The int key is compared with each disk's Index, not its Name. A disk without an
            // entry keeps its WMI-pass values, including an "NVMe" Type.
            Dictionary<int, SmartDiskAttributes> diskAttributes = GetSmartAttributes();
            foreach (DiskPhysicalDataClass physicalDataClass in currentDiskPhysicals)
            {
                if (diskAttributes.ContainsKey(physicalDataClass.Index))
                {
                    SmartDiskAttributes attributes = diskAttributes[physicalDataClass.Index];
                    // A SMART value replaces the WMI or NVMe value only when it is non-empty.
                    physicalDataClass.DriveSN = string.IsNullOrEmpty(attributes.DriveSerialNumber) ? physicalDataClass.DriveSN : attributes.DriveSerialNumber;
                    physicalDataClass.FirmwareRevision = string.IsNullOrEmpty(attributes.DriveFirmwareRevision) ? physicalDataClass.FirmwareRevision : attributes.DriveFirmwareRevision;
                    physicalDataClass.Model = string.IsNullOrEmpty(attributes.DriveModel) ? physicalDataClass.Model : attributes.DriveModel;

                    // When this configuration flag is set, the SMART interface and drive type are
                    // cleared, so both fields below come from the stored record. The dictionary's
                    // attributes object is changed in place.
                    if (TaConfigurationFile.Instance.ReadBool("diskPhysicalFakeData"))
                    {
                        attributes.InterfaceType = null;
                        attributes.DriveType = null;
                    }
                    // The fallback is the newest stored record of the same disk (same ID). With no
                    // such record the fallback is null. This also replaces the "NVMe" Type set
                    // during the WMI pass.
                    DiskPhysicalDataClass previousDiskPhysicalDataClass = GetStateFileData(providerStateFile, physicalDataClass.ID);
                    // If SMART's InterfaceType is empty and no stored record exists, the WMI
                    // InterfaceType read earlier becomes null.
                    physicalDataClass.InterfaceType = !string.IsNullOrEmpty(attributes.InterfaceType) ? attributes.InterfaceType :
                                                     (previousDiskPhysicalDataClass ?? new DiskPhysicalDataClass()).InterfaceType;
                    physicalDataClass.Type = !string.IsNullOrEmpty(attributes.DriveType) ? attributes.DriveType : 
                                            (previousDiskPhysicalDataClass ?? new DiskPhysicalDataClass()).Type;
                }
            }

            // Reached only when both WMI stages complete without an exception.
            MergeAndCollectDataclasses(currentDiskPhysicals, providerStateFile, dataClassCollector);
        }
        /// <summary>
        /// Get data from state file
        /// </summary>
        private DiskPhysicalDataClass GetStateFileData(ProviderStateFile providerStateFile, string id)
        {
            // Returns null when the state file is empty, holds no record with this ID, or cannot be
            // read or parsed.
            DiskPhysicalDataClass diskPhysicalDataClass = null;
            try
            {   
                // The whole state file is read and parsed once per SMART-matched disk. OrderBy is
                // stable, so among records with equal DateTime the one appearing last in the file
                // wins.
                var previousResult = JsonConvert.DeserializeObject<List<DiskPhysicalDataClass>>(providerStateFile.ReadFile());
                if (previousResult != null && previousResult.Count > 0)
                    diskPhysicalDataClass = previousResult.Where(item => item.ID == id).OrderBy(item => item.DateTime).LastOrDefault();
            }
            catch (Exception e)
            {
                LOG.Info("Exception occured in Getting state file data: " + e.Message);
            }
            return diskPhysicalDataClass;
        }
        /// <summary>
        /// DiskCheckUtils loads the attributes from the shared DiskCheck data folder and its source
        /// folder. Subclasses may override this method.
        /// </summary>
        protected virtual Dictionary<int, SmartDiskAttributes> GetSmartAttributes()
        {
            var diskCheckFolder = AdditionalSharedDataFolder("DiskCheck");
            var sourceFolder = SharedProviderDataSourceFolder("DiskCheck");
            Dictionary<int, SmartDiskAttributes> diskAttributes = DiskCheckUtils.LoadDiskAttributes(diskCheckFolder, sourceFolder);
            return diskAttributes;
        }

        /// <summary>
        /// If validation fails, an error is logged and a Windows event is written naming
        /// ETD_GetSMART.exe in the shared DiskCheck folder. False then stops collection.
        /// </summary>
        protected virtual bool ExecutableIsSigned()
        {
            string pathSharedByETDCheckDisk = SharedProviderDataSourceFolder("DiskCheck");
            if (DiskCheckUtils.ExecutableIsSigned(pathSharedByETDCheckDisk))
            {
                return true;
            }

            string message = string.Format("DiskPhysical executable didn't pass digital signature validation. Execution aborted: [{0}]", System.IO.Path.Combine(pathSharedByETDCheckDisk, "ETD_GetSMART.exe"));
            LOG.Error(message);
            LogWindowsEventError(message, WindowsEventCodes.ProvDiskPhysicalDigitalSignatureNotSigned);
            return false;
        }


        /// <summary>
        /// Selects every column, and the parsing loop reads the ones it needs by name, from
        /// DeviceID through TracksPerCylinder.
        /// </summary>
        protected virtual ProviderDataQuery GetWmiQueryResult()
        {
            return new ProviderDataQuery(@"SELECT * FROM Win32_DiskDrive");
        }
    }
}
