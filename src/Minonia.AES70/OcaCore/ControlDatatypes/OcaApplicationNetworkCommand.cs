namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    using System.ComponentModel;

    /// <summary>
    /// Application network commands that may be sent
    /// to every application object in the network.
    /// </summary>
    public enum OcaApplicationNetworkCommand
    {
        /// <summary>
        /// No action.
        /// </summary>
        [Description("None")]
        None = 0,

        /// <summary>
        /// The device(s) should prepare to start playing the event cue sound file,
        /// e.g. it should search for the file if it hasn't already been loaded.
        /// </summary>
        [Description("Prepare")]
        Prepare = 1,

        /// <summary>
        /// The device(s) should begin playing the event cue sound file
        /// if it has been loaded (and indicate when started by updating
        /// its state to Running).
        /// If its state is Stopped, the device(s) can assume the Prepare
        /// command was sent first and should attempt to find and load
        /// the cue file if it hasn't already loaded it.
        /// Start means "Start when ready".
        /// </summary>
        [Description("Start")]
        Start = 2,

        /// <summary>
        /// Temporarily halt all sound generation if there is an associated
        /// event cue sound file playing.
        /// </summary>
        [Description("Pause")]
        Pause = 3,

        /// <summary>
        /// Stop all sound generation from this device.
        /// </summary>
        [Description("Stop")]
        Stop = 4,

        /// <summary>
        /// Clear device to a state prior to any Prepare command.
        /// Usually this means the device should already be stopped
        /// before issuing a Reset command.
        /// </summary>
        [Description("Reset")]
        Reset = 5,
    }
}
