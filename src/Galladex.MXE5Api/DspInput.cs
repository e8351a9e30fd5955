/*
 * Wraps one DSP input block of a fixed-configuration controller as a trim level, a mute and a
 * polarity toggle. Initialize resolves the controller and checks the 1-based block number. It then
 * creates the three controls in the controller's per-block arrays and keeps references to those
 * same instances. The ramp properties and the events forward straight to the controls, so they
 * need a successful Initialize first. The action methods instead test isInitialized, and when it
 * is false they log a warning and do nothing.
 */
using System;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    public class DspInput : LoggingRoot
    {
        private MXE5FixedApi controller;
        private bool isInitialized;

        #region Dsp Input Controls
        /// <summary>
        /// Null until Initialize binds them, which is why the pass-through properties and event
        /// accessors can only be used after a successful Initialize.
        /// </summary>
        private GainControl Level;
        private MuteControl Mute;
        private ToggleControl Polarity;
        #endregion
        #region Properties
        public ushort BlockID { get; set; } = 1;

        /// <summary>
        /// Converts between int and the ramper's boolean: any positive value turns auto-repeat on,
        /// zero or a negative value turns it off, and the getter reads back 1 or 0.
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

        public DspInput() { }

        public void Initialize(ushort controllerID, ushort blockID)
        {
            if (isInitialized)
                return;

            // Throws out if the controller is invalid.
            controller = (MXE5FixedApi)MXE5Controllers.GetController(controllerID);
            if (controller == null)
            {
                LogWarning($"MXE5 Dsp Input Control error: Controller with ID {controllerID} does not exist.");
                return;
            }

            // Validate controller and block ID
            if (blockID < 1 || blockID > 24)
            {
                LogWarning($"MXE5 Dsp Input Control error: Block ID {blockID} is invalid, must be between 1 and {24}");
                return;
            }

            // Set the block ID
            BlockID = blockID = (ushort)(blockID - 1);
            controller.RequiresFixedConfig = true;
            // New controls replace whatever the slots held, so a later wrapper on the same block
            // takes over the slots while an earlier one keeps its old instances.
            controller.DspInputTrim[BlockID] = new GainControl();
            controller.DspInputMute[BlockID] = new MuteControl();
            controller.DspInputPolarity[BlockID] = new ToggleControl();

            // Point input to DSP input block
            Level = controller.DspInputTrim[BlockID];
            Mute = controller.DspInputMute[BlockID];
            Polarity = controller.DspInputPolarity[BlockID];

            // Sets the trim ramp range to -30 through 12; this has to follow the assignment of
            // Level above, since these setters go through Level.
            ValueFrom = -30;
            ValueTo = 12;

            isInitialized = true;
        }

        #region DSP Input Actions
        //Main Level
        public event EventHandler<SimplShortEventArgs> LevelChanged
        {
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
        /// The short goes to SetGain as given; no clamping to ValueFrom or ValueTo happens here.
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


        /// <summary>
        /// Passes the ushort to the mute control unchanged, so how values other than 0 and 1 are
        /// read is decided by MuteControl.
        /// </summary>
        public void SetMute(ushort value)
        {

            if (!CheckInitialized())

                return;


            Mute.SetMute(value);

        }
        //Polarity Method
        public event EventHandler<SimplUShortEventArgs> PolarityChanged
        {
            add { lock (eventLock) { Polarity.StateChanged += value; } }
            remove { lock (eventLock) { Polarity.StateChanged -= value; } }
        }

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

            LogWarning($"MXE5 Dsp Input Control error: Component not initialized!");
            return false;
        }
    }
}
