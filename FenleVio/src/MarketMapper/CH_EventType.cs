namespace MarketMapper
{
    /// <summary>
    /// One sport (event type) in the combined hierarchy; kept in a persisted list.
    /// </summary>
    public class CH_EventType
    {
        public long EventTypeID;
    }
}
