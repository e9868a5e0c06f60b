namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Message-bus payload carrying one Tob.
    /// </summary>
    public class EventAggregatorTob
    {
        public DataPresentation.Tob Tob { get; set; }
    }
}
