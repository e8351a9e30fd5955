/*
 * Wraps one input channel of one zone mixer on a fixed-configuration controller as a level, a mute
 * and a pan control. Initialize checks the zone (1 to 24) and input (1 to 26) numbers and turns
 * them into 0-based indexes. It creates the three controls in the controller's two-dimensional
 * arrays and binds them here. It can also put the mute into an interlock group. Level and pan each
 * have ramp-style actions, a setter and value and text events. Mute has a toggle and an event. The
 * events and ramp properties need a successful Initialize, and the actions check isInitialized.
 */
using System;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    public class ZoneMixerInput : LoggingRoot
    {
        private MXE5FixedApi controller;
        private bool isInitialized;

        #region Mixer Zone Input Controls
        /// <summary>
        /// Null until Initialize binds them; the ramp properties and event accessors use them
        /// without checking.
        /// </summary>
        private GainControl Level;
        private MuteControl Mute;
        private PanControl Pan;
        #endregion
        #region Properties
        /// <summary>
        /// Both hold 1 before Initialize and the 0-based indexes after it.
        /// </summary>
        public ushort ZoneID { get; set; } = 1;
        public ushort InputID { get; set; } = 1;
        /// <summary>
        /// Any positive value enables auto-repeat on the level ramp; zero or below disables it, and
        /// the getter yields 1 or 0.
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

        public ZoneMixerInput() { }

        /// <summary>
        /// The interlock arguments apply only to the mute control, not to level or pan.
        /// </summary>
        public void Initialize(ushort controllerID, ushort zoneID, ushort inputID, string interlockGroup = "None", ushort invertInterlock = 0)
        {
            if (isInitialized)
                return;

            // Throw out if the controller is invalid.
            controller = (MXE5FixedApi)MXE5Controllers.GetController(controllerID);
            if (controller == null)
            {
                LogWarning($"MXE5 Mixer Zone Input Control error: Controller with ID {controllerID} does not exist.");
                return;
            }

            // Validate Zone and Input ID
            if (zoneID < 1 || zoneID > 24)
            {
                LogWarning($"MXE5 Mixer Zone Input Control error: Zone ID {zoneID} is invalid, must be between 1 and {24}");
                return;
            }
            
            // Each failed check returns before any slot is touched, so a bad input number leaves
            // the controller arrays unchanged.
            if (inputID < 1 || inputID > 26)
            {
                LogWarning($"MXE5 Mixer Zone Input Control error: Input ID {inputID} is invalid, must be between 1 and {26}");
                return;
            }

            // Set the Zone and Input ID
            ZoneID = zoneID = (ushort)(zoneID - 1);
            InputID = inputID = (ushort)(inputID - 1);
            controller.RequiresFixedConfig = true;
            // Slots are keyed by the zone and input pair; assigning here replaces any controls
            // another wrapper put there for the same pair.
            controller.ZoneMixerInputLevel[ZoneID, InputID] = new GainControl();
            controller.ZoneMixerInputMute[ZoneID, InputID] = new MuteControl();
            controller.ZoneMixerInputPan[ZoneID, InputID] = new PanControl();

            // Point input to Mixer Zone path
            Level = controller.ZoneMixerInputLevel[ZoneID, InputID];
            Mute = controller.ZoneMixerInputMute[ZoneID, InputID];
            Pan = controller.ZoneMixerInputPan[ZoneID, InputID];

            // Register Mute with Interlock group if it is not None
            if (!string.IsNullOrEmpty(interlockGroup) && interlockGroup != "None")
            {
                Mute.RegisterInterlockGroup(interlockGroup);
                Mute.InvertInterlock = invertInterlock > 0;
            }
            
            isInitialized = true;
        }

        #region Mixer Zone Input Actions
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

        //Pan Methods
        public event EventHandler<SimplShortEventArgs> PanChanged
        {
            add { lock (eventLock) { Pan.ValueChanged += value; } }
            remove { lock (eventLock) { Pan.ValueChanged -= value; } }
        }
        public event EventHandler<SimplStringEventArgs> PanTextChanged
        {
            add { lock (eventLock) { Pan.ValueReadingChanged += value; } }
            remove { lock (eventLock) { Pan.ValueReadingChanged -= value; } }
        }

        /// <summary>
        /// PanRight maps to Increase and PanLeft to Decrease, so a larger pan value means further
        /// right.
        /// </summary>
        public void PanRight()
        {
            if (!CheckInitialized())
                return;

            Pan.Increase();
        }

        public void PanLeft()
        {
            if (!CheckInitialized())
                return;

            Pan.Decrease();
        }

        public void PanStop()
        {
            if (!CheckInitialized())
                return;

            Pan.Stop();
        }

        public void SetPan(short position)
        {
            // Clamps to -100 through 100 before the initialization check: 150 becomes 100, -250
            // becomes -100 and 40 stays 40. The value is only sent when the wrapper is
            // initialized.
            int pos = Math.Min(100, Math.Max((int)position, -100));
            if (!CheckInitialized())
                return;

            Pan.SetPosition(pos);
        }
        #endregion

        // Control Initialization Check
        private bool CheckInitialized()
        {
            if (isInitialized)
                return true;

            LogWarning($"MXE5 Mixer Zone Input Control error: Component not initialized!");
            return false;
        }
    }
}
