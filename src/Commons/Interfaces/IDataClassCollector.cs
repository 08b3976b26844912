using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// Takes the new records of a provider. The client program hands it in.
    /// </summary>
    public interface IDataClassCollector
    {
        void Collect(DataClass dataClass);
    }
}
