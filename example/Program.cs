using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Providers.DiskPhysical;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Example
{
    /// <summary>
    /// Does the client program's part: one collect of the physical disks against the state file
    /// named by the one argument, printing each record handed on as a JSON line.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            new DiskPhysicalProvider().CollectNewDataClasses(new ProviderStateFile(args[0]), new ConsoleCollector());
        }

        private class ConsoleCollector : IDataClassCollector
        {
            public void Collect(DataClass dataClass)
            {
                var key = dataClass.GetType().GetCustomAttribute<DataClassKeyAttribute>().Key;
                Console.WriteLine(JsonConvert.SerializeObject(new Dictionary<string, DataClass> { { key, dataClass } }));
            }
        }
    }
}
