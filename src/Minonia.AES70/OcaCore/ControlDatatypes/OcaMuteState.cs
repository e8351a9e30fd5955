namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of mute states for a Gain Object
    /// </summary>
    public enum OcaMuteState
    {
        /// <summary>
        /// muted
        /// </summary>
        Muted = 1,

        /// <summary>
        /// unmuted
        /// </summary>
        Unmuted = 2,
    }
}
