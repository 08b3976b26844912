using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// A record that a provider collects. Its own JSON names start at "2".
    /// </summary>
    public abstract class DataClass
    {
        [JsonProperty("0")]
        public abstract string ClassVersion { get; }

        [JsonProperty("1")]
        public abstract DateTime DateTime { get; set; }
    }
}
