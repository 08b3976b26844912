namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// A record of something that can be present or gone, told apart by ID.
    /// </summary>
    public interface IDetectable
    {
        string ID { get; }

        string Detected { get; set; }
    }
}
