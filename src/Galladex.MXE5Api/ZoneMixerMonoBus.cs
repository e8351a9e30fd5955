/*
 * Wraps one bus of one zone mixer on a fixed-configuration controller as a level and a mute.
 * Initialize checks the zone (1 to 24) and bus (1 to 8) numbers and turns them into 0-based
 * indexes. It creates controls only in the left-channel level and mute arrays for that pair and
 * binds them here. The events and ramp properties forward to those controls and need a successful
 * Initialize. The actions check isInitialized and log a warning when it is false.
 */
using System;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    public class ZoneMixerMonoBus : LoggingRoot
    {
        private MXE5FixedApi controller;
        private bool isInitialized;

        #region Mixer Bus Output Controls
        /// <summary>
        /// Null until Initialize binds them to the left-channel slots.
        /// </summary>
        private GainControl Level;
        private MuteControl Mute;
        #endregion
        #region Properties
        public ushort ZoneID { get; set; } = 1;
        /// <summary>
        /// Holds 1 before Initialize and the 0-based bus index after it.
        /// </summary>
        public ushort BusID { get; set; } = 1;
        ushort IsStereo { get; set; } = 0;

        /// <summary>
        /// Any positive value turns auto-repeat on and zero or below turns it off; the getter
        /// reports 1 or 0.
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

        public ZoneMixerMonoBus() { }

        public void Initialize(ushort controllerID, ushort zoneID, ushort busID)
        {
            if (isInitialized)
                return;

            // Throw out if the controller is invalid.
            controller = (MXE5FixedApi)MXE5Controllers.GetController(controllerID);
            if (controller == null)
            {
                LogWarning($"MXE5 Mixer Zone Bus Control error: Controller with ID {controllerID} does not exist.");
                return;
            }

            // Validate controller and block ID
            if (zoneID < 1 || zoneID > 24)
            {
                LogWarning($"MXE5 Mixer Zone Bus Control error: Zone ID {zoneID} is invalid, must be between 1 and {24}");
                return;
            }

            // Buses run from 1 to 8, giving indexes 0 to 7; a failure here returns after the zone
            // has already been checked.
            if (busID < 1 || busID > 8)
            {
                LogWarning($"MXE5 Mixer Zone Bus Control error: Bus ID {busID} is invalid, must be between 1 and {8}");
                return;
            }

            // Set the Zone and Input ID
            ZoneID = zoneID = (ushort)(zoneID - 1);
            BusID = busID = (ushort)(busID - 1);
            controller.RequiresFixedConfig = true;
            // Only the left-channel arrays get controls, so level and mute act on the left slot of
            // the bus.
            controller.ZoneMixerBusLevelLeft[ZoneID, BusID] = new GainControl();
            controller.ZoneMixerBusMuteLeft[ZoneID, BusID] = new MuteControl();

            // Point input to Mixer Zone path
            Level = controller.ZoneMixerBusLevelLeft[ZoneID, BusID];
            Mute = controller.ZoneMixerBusMuteLeft[ZoneID, BusID];

            isInitialized = true;
        }

        #region Mixer Bus Output Actions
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

        /// <summary>
        /// Increase, Decrease and Stop all drive the same left-channel level ramp.
        /// </summary>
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
        /// The short goes straight to SetGain; no clamping is done here.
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
        /// Toggling is the only way this class changes mute; there is no absolute mute setter.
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

            LogWarning($"MXE5 Mixer Zone Bus Control error: Component not initialized!");
            return false;
        }
    }
}
