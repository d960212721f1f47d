/*
 * Enumerations shared across the transmitter: broadcast element kinds, log severities, and the
 * player's playing state.
 */
namespace Solrovan.CurplayTransmitter.Common
{
    public enum ElementType
    {
        Commercial,
        News,
        Music,
        Program,
        Unknown,
    }

    public enum LogType
    {
        Info,
        Warning,
        Error,
    }

    public enum PlayingStatus
    {
        Stopped,
        Playing,
        Retransmission,
    }
}
