using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes
{
    /// <summary>
    /// The key that identifies a record type in stored state and output.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataClassKeyAttribute : Attribute
    {
        public DataClassKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
