using System;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// Runs a WMI query and reads the properties of one row at a time. A null property reads as
    /// null or 0.
    /// </summary>
    public class ProviderDataQuery
    {
        private readonly ManagementObjectCollection.ManagementObjectEnumerator rows;

        public ProviderDataQuery(string wql)
        {
            rows = new ManagementObjectSearcher(wql).Get().GetEnumerator();
        }

        public bool MoveNext()
        {
            return rows.MoveNext();
        }

        public string ReadString(string propertyName)
        {
            return rows.Current[propertyName]?.ToString();
        }

        public int ReadInt(string propertyName)
        {
            return Convert.ToInt32(rows.Current[propertyName]);
        }

        public long ReadLong(string propertyName)
        {
            return Convert.ToInt64(rows.Current[propertyName]);
        }
    }
}
