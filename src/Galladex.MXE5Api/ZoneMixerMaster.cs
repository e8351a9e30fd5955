/*
 * Wraps the master output of one zone mixer on a fixed-configuration controller as a level and a
 * mute. Initialize resolves the controller and validates the 1-based zone number against 1 to 24.
 * It marks the controller as needing its fixed configuration, creates a GainControl and a
 * MuteControl in that zone's slots, and binds the same instances here. The events and ramp
 * properties forward directly to those controls and need a successful Initialize. Increase,
 * Decrease, Stop, SetLevel and ToggleMute check isInitialized and log a warning when it is false.
 */
using System;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    public class ZoneMixerMaster : LoggingRoot
    {
        private MXE5FixedApi controller;
        private bool isInitialized;

        #region Mixer Bus Output Controls
        /// <summary>
        /// Null until Initialize binds them, so reading a ramp property before then dereferences
        /// null.
        /// </summary>
        private GainControl Level;
        private MuteControl Mute;
        #endregion
        #region Properties
        public ushort ZoneID { get; set; } = 1;

        /// <summary>
        /// Positive values enable auto-repeat and zero or below disable it; the getter gives 1 or
        /// 0.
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

        public ZoneMixerMaster() { }

        public void Initialize(ushort controllerID, ushort zoneID)
        {
            if (isInitialized)
                return;

            // Throw out if the controller is invalid.
            controller = (MXE5FixedApi)MXE5Controllers.GetController(controllerID);
            if (controller == null)
            {
                LogWarning($"MXE5 Mixer Zone Master Control error: Controller with ID {controllerID} does not exist.");
                return;
            }

            // Validate controller and block ID
            if (zoneID < 1 || zoneID > 24)
            {
                LogWarning($"MXE5 Mixer Zone Master Control error: Zone ID {zoneID} is invalid, must be between 1 and {24}");
                return;
            }

            // Set the block ID
            ZoneID = zoneID = (ushort)(zoneID - 1);
            controller.RequiresFixedConfig = true;
            // These per-zone slots are replaced outright, so the controller and this wrapper share
            // the new instances.
            controller.ZoneMixerMasterLevel[ZoneID] = new GainControl();
            controller.ZoneMixerMasterMute[ZoneID] = new MuteControl();
            
            // Point input to Mixer Zone path
            Level = controller.ZoneMixerMasterLevel[ZoneID];
            Mute = controller.ZoneMixerMasterMute[ZoneID];

            isInitialized = true;
        }

        #region Mixer Bus Output Actions
        //Main Level
        public event EventHandler<SimplShortEventArgs> LevelChanged
        {
            // eventLock serializes subscriptions made through this wrapper; the handlers live on
            // the level control's event.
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
        /// The short goes to SetGain unchanged, with no clamping in this class.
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
        /// <summary>
        /// Mute changes here only by toggling; there is no absolute mute setter in this class.
        /// </summary>
        public void ToggleMute()
        {
            if (!CheckInitialized())
                return;

            Mute.Toggle();
        }
        #endregion

        // Control Initialization Check
        private bool CheckInitialized()
        {
            if (isInitialized)
                return true;

            LogWarning($"MXE5 Mixer Zone Master Control error: Component not initialized!");
            return false;
        }
    }
}
