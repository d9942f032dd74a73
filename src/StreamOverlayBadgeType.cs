/// <summary>
/// Badge kinds, numbered 0 to 3 in declaration order because none sets a value.
/// </summary>
public enum StreamOverlayBadgeType
{
    FOLLOW,
    STREAMER,
    SUBSCRIBER,
    BITS
}
