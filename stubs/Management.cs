// Stand-in for System.Management (WMI), only what ProviderDataQuery calls. A query
// "SELECT ... FROM <Class>" answers with the instances of <Class> in the JSON file named by the
// environment variable WMI_REPOSITORY, read at each query; without that file the query throws.
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var repository = JObject.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("WMI_REPOSITORY")));
            var className = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            // A class missing from the file answers with no rows here, where WMI throws an
            // invalid-class ManagementException.
            return new ManagementObjectCollection((JArray)repository[className] ?? new JArray());
        }
    }

    public class ManagementObjectCollection
    {
        private readonly JArray instances;

        internal ManagementObjectCollection(JArray instances)
        {
            this.instances = instances;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances.GetEnumerator());
        }

        public class ManagementObjectEnumerator
        {
            private readonly IEnumerator<JToken> instances;

            internal ManagementObjectEnumerator(IEnumerator<JToken> instances)
            {
                this.instances = instances;
            }

            public ManagementBaseObject Current
            {
                get { return new ManagementBaseObject((JObject)instances.Current); }
            }

            public bool MoveNext()
            {
                return instances.MoveNext();
            }
        }
    }

    public class ManagementBaseObject
    {
        private readonly JObject properties;

        internal ManagementBaseObject(JObject properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            // A property the instance lacks reads as null here, where WMI throws, and an array
            // value also reads as null.
            get { return (properties[propertyName] as JValue)?.Value; }
        }
    }
}
