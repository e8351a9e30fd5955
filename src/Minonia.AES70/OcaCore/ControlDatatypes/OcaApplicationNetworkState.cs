namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    using System.ComponentModel;

    /// <summary>
    /// Application network states entered by applications and together with
    /// device state sound file event information, can be used to control multiple
    /// devices in a coordinated way.
    /// </summary>
    public enum OcaApplicationNetworkState
    {
        /// <summary>
        /// Network state not currently known.
        /// There is no command that will put a device into this state.
        /// At boot time, this should be the initial value.
        /// Once a state change occurs, the device can return to the Unknown state.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The device is not yet ready to generate any sound or connect
        /// audio nor have particular parameters set.
        /// NotReady is the initial value of this property when a device is
        /// reset or power cycled since event information settings may need
        /// to retrieved.
        /// A Reset command sets this property to NotReady.
        /// </summary>
        [Description("Not Ready")]
        NotReady = 1,

        /// <summary>
        /// The device is loading event sound file cue(s).
        /// This occurs in response to a Prepare command.
        /// </summary>
        [Description("Readying")]
        Readying = 2,

        /// <summary>
        /// The device is loaded with any required sound file(s) to play an event.
        /// </summary>
        [Description("Ready")]
        Ready = 3,

        /// <summary>
        /// The device is playing a sound file cue if configured to do so.
        /// </summary>
        [Description("Running")]
        Running = 4,

        /// <summary>
        /// The device has temporarily paused playing of
        /// any event cue sound file.
        /// </summary>
        [Description("Paused")]
        Paused = 5,

        /// <summary>
        /// The device is temporarily stopping audio generation or is waiting
        /// for playing of an alert sound to end before stopping generating audio.
        /// When this state ends, the state will transition to Stopped.
        /// </summary>
        [Description("Stopping")]
        Stopping = 6,

        /// <summary>
        /// The device has stopped playing an alert sound file and has stopped
        /// generating audio.
        /// </summary>
        [Description("Stopped")]
        Stopped = 7,

        /// <summary>
        /// Any device or process fault has occurred.
        /// </summary>
        [Description("Fault")]
        Fault = 8,
    }
}
