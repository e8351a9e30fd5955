/*
 * Wraps one DSP output block of a fixed-configuration controller as a level, a mute and a polarity
 * toggle. Initialize resolves the controller and validates the 1-based block number. It creates
 * the three controls in the controller's output arrays and binds the same instances here. The
 * events and the ramp properties forward directly to the bound controls and so need a successful
 * Initialize. The action methods test isInitialized first and only log a warning when it is false.
 * There is no absolute mute setter; mute changes only through ToggleMute.
 */
using System;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    public class DspOutput : LoggingRoot
    {
        private MXE5FixedApi controller;
        private bool isInitialized;

        #region DSP Output Controls
        /// <summary>
        /// Null until Initialize binds them; the ramp properties and event accessors dereference
        /// them without a check.
        /// </summary>
        private GainControl Level;
        private MuteControl Mute;
        private ToggleControl Polarity;
        #endregion
        #region Properties
        public ushort BlockID { get; set; } = 1;

        /// <summary>
        /// Any positive value turns auto-repeat on, zero or below turns it off, and the getter
        /// returns 1 or 0.
        /// </summary>
        public int AutoRepeat
        {
            get { return Level.Ramper.AutoRepeat ? 1 : 0; }
            set { Level.Ramper.AutoRepeat = value > 0; }
        }

        public int AutoRepeatDelay
        {
            get { return Level.Ramper.AutoRepeatDelay; }
            set { Level.Ramper.AutoRepeatDelay = value; }
        }

        public int AutoRepeatInterval
        {
            get { return Level.Ramper.AutoRepeatInterval; }
            set { Level.Ramper.AutoRepeatInterval = value; }
        }

        public int ValueFrom
        {
            get { return Level.Ramper.ValueFrom; }
            set { Level.Ramper.ValueFrom = value; }
        }

        public int ValueTo
        {
            get { return Level.Ramper.ValueTo; }
            set { Level.Ramper.ValueTo = value; }
        }

        public int ValueStep
        {
            get { return Level.Ramper.ValueStep; }
            set { Level.Ramper.ValueStep = value; }
        }

        private object eventLock = new object();

        #endregion

        public DspOutput() { }

        public void Initialize(ushort controllerID, ushort blockID)
        {
            if (isInitialized)
                return;

            // Throws out if the controller is invalid.
            controller = (MXE5FixedApi)MXE5Controllers.GetController(controllerID);
            if (controller == null)
            {
                LogWarning($"MXE5 Dsp Output Control error: Controller with ID {controllerID} does not exist.");
                return;
            }

            // Validate controller and block ID
            if (blockID < 1 || blockID > 24)
            {
                LogWarning($"MXE5 Dsp Output Control error: Block ID {blockID} is invalid, must be between 1 and {24}");
                return;
            }

            // Set the block ID
            BlockID = blockID = (ushort)(blockID - 1);
            controller.RequiresFixedConfig = true;
            // Replaces anything already in these slots, so the controller and this wrapper share
            // the new instances from here on.
            controller.DspOutputLevel[BlockID] = new GainControl();
            controller.DspOutputMute[BlockID] = new MuteControl();
            controller.DspOutputPolarity[BlockID] = new ToggleControl();

            // Point input to DSP output block
            Level = controller.DspOutputLevel[BlockID];
            Mute = controller.DspOutputMute[BlockID];
            Polarity = controller.DspOutputPolarity[BlockID];

            // No ramp limits are set here, so ValueFrom and ValueTo keep whatever the GainControl
            // starts with until a caller changes them.
            isInitialized = true;
        }

        #region DSP Output Actions
        //Main Level
        public event EventHandler<SimplShortEventArgs> LevelChanged
        {
            // eventLock only serializes subscriptions made through this wrapper; the handler
            // itself is stored on the level control's event.
            add { lock (eventLock) { Level.ValueChanged += value; } }
            remove { lock (eventLock) { Level.ValueChanged -= value; } }
        }
        public event EventHandler<SimplStringEventArgs> LevelTextChanged
        {
            add { lock (eventLock) { Level.ValueReadingChanged += value; } }
            remove { lock (eventLock) { Level.ValueReadingChanged -= value; } }
        }

        public void Increase()
        {
            if (!CheckInitialized())
                return;

            Level.Increase();
        }

        public void Decrease()
        {
            if (!CheckInitialized())
                return;

            Level.Decrease();
        }

        public void Stop()
        {
            if (!CheckInitialized())
                return;

            Level.Stop();
        }

        /// <summary>
        /// The value goes to SetGain unchanged, with no clamping in this class.
        /// </summary>
        public void SetLevel(short level)
        {
            if (!CheckInitialized())
                return;

            Level.SetGain(level);
        }

        //Mute Method
        public event EventHandler<SimplUShortEventArgs> MuteChanged
        {
            add { lock (eventLock) { Mute.StateChanged += value; } }
            remove { lock (eventLock) { Mute.StateChanged -= value; } }
        }
        public void ToggleMute()
        {
            if (!CheckInitialized())
                return;

            Mute.Toggle();
        }

        //Polarity Method
        public event EventHandler<SimplUShortEventArgs> PolarityChanged
        {
            add { lock (eventLock) { Polarity.StateChanged += value; } }
            remove { lock (eventLock) { Polarity.StateChanged -= value; } }
        }

        /// <summary>
        /// Flips the current polarity state; there is no setter for an absolute polarity value.
        /// </summary>
        public void TogglePolarity()
        {
            if (!CheckInitialized())
                return;

            Polarity.Toggle();
        }
        #endregion

        // Control Initialization Check
        private bool CheckInitialized()
        {
            if (isInitialized)
                return true;

            LogWarning($"MXE5 Dsp Output Control error: Component not initialized!");
            return false;
        }
    }
}
