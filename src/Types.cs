/*
 * Gives names to the byte values carried in protocol messages: where card data came from, which
 * report a message holds, and whether access was accepted or why it was rejected.
 */
namespace BelneLin
{
    public enum MelraviaProtocolMessageCardDataOrigin
    {
        None = 0,
        NoCardData = 1,
        Prox = 2,
        Keypad = 3,
        External = 4,
        SmartCard = 5
    }

    /// <summary>
    /// Each member has an explicit value starting from None = 0, so casting a raw byte maps
    /// directly to it. A value outside the list still casts, but matches no name.
    /// </summary>
    public enum MelraviaProtocolMessageType
    {
        None = 0,
        DeviceTypeReport = 1,
        CommConfigWithHistoryReport = 2,
        EndOfStoredEvents = 3,
        EventReport = 4,
        LockdownStatusReport = 5,
        OutputsStatusReport = 6,
        SwitchesStatusReport = 7,
        UnlockIntervalRemainingReport = 8,
        PseudoStatusReport = 9
    }

    public enum MelraviaProtocolMessageAcceptReject
    {
        None = 0,
        StatusChange = 1,
        Accept = 2,
        RejectNoBadge = 3,
        RejectNoTimezone = 4,
        RejectLockdown = 5,
        RejectDatabaseTimeout = 6,
        RejectInternalError = 7
    }
}
