/*
 * Holds one physical disk's details as the disk provider assembles them from WMI, NVMe and SMART
 * sources, with each property serialized to JSON under a numeric key from "2" to "19". ID is just
 * Name, and the provider uses it to find the same disk's earlier stored record. Equality and
 * hashing cover every numbered property but not DateTime, so two readings of an unchanged disk
 * taken at different times compare equal.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.DiskPhysical
{
    [DataClassKey("7.11")]
    public class DiskPhysicalDataClass : DataClass,IDetectable
    {
        /// <summary>
        /// ID has no setter of its own and follows Name. Two disks with the same Name share an ID,
        /// and a null Name gives a null ID.
        /// </summary>
        public string ID
        {
            get { return Name; } 
        }

        public override string ClassVersion { get { return "1.3"; } }

        /// <summary>
        /// The provider sets this at collection time and uses it to pick the newest stored record,
        /// but Equals and GetHashCode leave it out.
        /// </summary>
        public override DateTime DateTime
        {
            get; set;
        }

        [JsonProperty("2")]
        public string Detected
        {
            get;set;
        }

        [JsonProperty("3")]
        public string Name
        {
            get; set;
        }

        [JsonProperty("4")]
        public string Manufacturer
        {
            get; set;
        }

        [JsonProperty("5")]
        public string Model
        {
            get; set;
        }

        /// <summary>
        /// Holds megabytes, not bytes, because the provider divides the WMI byte count by 1024
        /// twice using integer division.
        /// </summary>
        [JsonProperty("6")]
        public long Size
        {
            get; set;
        }

        [JsonProperty("7")]
        public string DriveSN
        {
            get; set;
        }

        [JsonProperty("8")]
        public int Index
        {
            get; set;
        }

        [JsonProperty("9")]
        public string FirmwareRevision
        {
            get; set;
        }
        /// <summary>
        /// After the WMI pass this is "NVMe" or empty. The provider may later replace it with the
        /// SMART drive type or the stored value.
        /// </summary>
        [JsonProperty("10")]
        public string Type
        {
            get; set;
        }
        [JsonProperty("11")]
        public string InterfaceType
        {
            get; set;
        }
        [JsonProperty("12")]
        public string DriveStatus
        {
            get; set;
        }
        [JsonProperty("13")]
        public int Partitions
        {
            get; set;
        }
        [JsonProperty("14")]
        public int SectorsPerTrack
        {
            get; set;
        }
        [JsonProperty("15")]
        public long TotalCylinders
        {
            get; set;
        }
        [JsonProperty("16")]
        public int TotalHeads
        {
            get; set;
        }
        [JsonProperty("17")]
        public long TotalSectors
        {
            get; set;
        }
        [JsonProperty("18")]
        public long TotalTracks
        {
            get; set;
        }
        [JsonProperty("19")]
        public int TracksPerCylinder
        {
            get; set;
        }
        /// <summary>
        /// Compares strings with static string.Equals, which is ordinal and treats two nulls as
        /// equal, and compares numbers with ==. The caller must pass a non-null other; the object
        /// overload guarantees that.
        /// </summary>
        protected bool Equals(DiskPhysicalDataClass other)
        {
            return string.Equals(Detected, other.Detected) && string.Equals(Name, other.Name) && string.Equals(Manufacturer,other.Manufacturer) && string.Equals(Model,other.Model) && Size == other.Size && string.Equals(DriveSN, other.DriveSN) && Index == other.Index && 
                string.Equals(FirmwareRevision, other.FirmwareRevision) && string.Equals(Type, other.Type) && string.Equals(InterfaceType, other.InterfaceType)
                && string.Equals(DriveStatus, other.DriveStatus) && Partitions == other.Partitions && SectorsPerTrack == other.SectorsPerTrack && TotalCylinders == other.TotalCylinders && TotalHeads == other.TotalHeads
                && TotalSectors == other.TotalSectors && TotalTracks == other.TotalTracks && TracksPerCylinder == other.TracksPerCylinder;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact runtime type match, so a derived-class instance never equals a
            // base instance with the same values.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((DiskPhysicalDataClass)obj);
        }

        /// <summary>
        /// Folds the same fields Equals compares, so equal objects hash alike. Each step multiplies
        /// by 397 and XORs the next field, and unchecked makes overflow wrap instead of throw. Null
        /// strings add 0, so a record with every string null and every number zero hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Detected != null ? Detected.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Manufacturer != null ? Manufacturer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Model != null ? Model.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Size.GetHashCode();
                hashCode = (hashCode * 397) ^ (DriveSN != null ? DriveSN.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Index;
                hashCode = (hashCode * 397) ^ (FirmwareRevision != null ? FirmwareRevision.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Type != null ? Type.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InterfaceType != null ? InterfaceType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DriveStatus != null ? DriveStatus.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Partitions;
                hashCode = (hashCode * 397) ^ SectorsPerTrack;
                hashCode = (hashCode * 397) ^ TotalCylinders.GetHashCode();
                hashCode = (hashCode * 397) ^ TotalHeads;
                hashCode = (hashCode * 397) ^ TotalSectors.GetHashCode();
                hashCode = (hashCode * 397) ^ TotalTracks.GetHashCode();
                hashCode = (hashCode * 397) ^ TracksPerCylinder;
                return hashCode;
            }
        }
    }

}
