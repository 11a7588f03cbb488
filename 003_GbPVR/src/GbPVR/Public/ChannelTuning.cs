namespace GBPVR.Public
{
    /// <summary>
    /// The tuning details of a channel, handed to the recorders.
    /// </summary>
    public class ChannelTuning
    {
    }
}
