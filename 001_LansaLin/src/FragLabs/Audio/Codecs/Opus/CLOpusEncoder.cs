namespace FragLabs.Audio.Codecs.Opus
{
    /// <summary>
    /// OPUS encoder application types
    /// </summary>
    public enum Application : int
    {
        /// <summary>
        /// These values are passed unchanged to the native Opus library, so they must match its
        /// constants.
        /// </summary>
        Voip = 2048,
        Audio = 2049,
        Restricted_LowLatency = 2051
    }

    /// <summary>
    /// OPUS Return codes
    /// </summary>
    public enum Errors : int
    {
        /// <summary>
        /// Negative values are failures returned by the native Opus calls.
        /// </summary>
        OK = 0,
        BadArg = -1,
        BufferToSmall = -2,
        InternalError = -3,
        InvalidPacket = -4,
        Unimplemented = -5,
        InvalidState = -6,
        AllocFail = -7
    }

    /// <summary>
    /// OPUS control requests
    /// </summary>
    public enum Ctl : int
    {
        /// <summary>
        /// These are Opus CTL request numbers, so they must not be renumbered.
        /// </summary>
        SetBitrateRequest = 4002,
        GetBitrateRequest = 4003,
    }
}
