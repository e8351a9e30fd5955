/*
 * Binds one stereo bus of one zone mixer on an MXE5 controller to left and right gain and mute
 * controls. Initialize looks up the controller, checks the 1-based zone and bus numbers, and
 * converts them to 0-based indexes. It then places new control objects in the controller's
 * zone-mixer arrays and keeps references to them. Ramp settings are written to both channels but
 * read back from the left one only. Action methods run only after a successful Initialize, and
 * event subscriptions are passed straight to the underlying controls.
 */
using System;
namespace Galladex.MXE5Api
{
    public class ZoneMixerStereoBus : Minonia.Utilities.LoggingRoot
    {
        private MXE5FixedApi controller;
        private bool isInitialized;
        private GainControl LevelLeft;
        private MuteControl MuteLeft;
        private GainControl LevelRight;
        private MuteControl MuteRight;

        /// <summary>
        /// Any positive value turns auto-repeat on for both channels, and zero or a negative value
        /// turns it off; the getter reports the left channel as 1 or 0. These ramp properties
        /// dereference the controls, so they are usable only after Initialize succeeds.
        /// </summary>
        public int AutoRepeat { get { return LevelLeft.Ramper.AutoRepeat ? 1 : 0; } set { LevelLeft.Ramper.AutoRepeat = value > 0; LevelRight.Ramper.AutoRepeat = value > 0; } }
        public int AutoRepeatDelay { get { return LevelLeft.Ramper.AutoRepeatDelay; } set { LevelLeft.Ramper.AutoRepeatDelay = value; LevelRight.Ramper.AutoRepeatDelay = value; } }
        public int AutoRepeatInterval { get { return LevelLeft.Ramper.AutoRepeatInterval; } set { LevelLeft.Ramper.AutoRepeatInterval = value; LevelRight.Ramper.AutoRepeatInterval = value; } }
        public int ValueFrom { get { return LevelLeft.Ramper.ValueFrom; } set { LevelLeft.Ramper.ValueFrom = value; LevelRight.Ramper.ValueFrom = value; } }
        public int ValueTo { get { return LevelLeft.Ramper.ValueTo; } set { LevelLeft.Ramper.ValueTo = value; LevelRight.Ramper.ValueTo = value; } }
        public int ValueStep { get { return LevelLeft.Ramper.ValueStep; } set { LevelLeft.Ramper.ValueStep = value; LevelRight.Ramper.ValueStep = value; } }
        private object eventLock = new object();

        /// <summary>
        /// These default to 1 but hold 0-based indexes after Initialize; for example, zone 3 and
        /// bus 8 are stored as 2 and 7.
        /// </summary>
        public ushort ZoneID { get; set; } = 1;
        public ushort BusID { get; set; } = 1;

        public ZoneMixerStereoBus() { }
        public void Initialize(ushort controllerID, ushort zoneID, ushort busID)
        {
            // A second call is ignored, so the controller and controls stay fixed after the first
            // success. A call that fails validation leaves the flag false, so it can be retried
            // with corrected arguments.
            if (isInitialized)
                return;

            controller = (MXE5FixedApi)MXE5Controllers.GetController(controllerID);

            if (controller == null) { LogWarning(string.Format("MXE5 Mixer Zone Bus Control error: Controller with ID {0} does not exist.", controllerID)); return; }
            // Out-of-range numbers such as zone 0 or 25, or bus 9, log a warning and return
            // without changing any state.
            if (zoneID < 1 || zoneID > 24) { LogWarning(string.Format("MXE5 Mixer Zone Bus Control error: Zone ID {0} is invalid, must be between 1 and {1}", zoneID, 24)); return; }
            if (busID < 1 || busID > 8) { LogWarning(string.Format("MXE5 Mixer Zone Bus Control error: Bus ID {0} is invalid, must be between 1 and {1}", busID, 8)); return; }

            // The validated argument is reassigned as well as the property, so both carry the
            // 0-based index from here on.
            ZoneID = zoneID = (ushort)(zoneID - 1);
            BusID = busID = (ushort)(busID - 1);

            controller.RequiresFixedConfig = true;

            // New controls replace anything already in these array slots at the same zone and bus
            // indexes.
            controller.ZoneMixerBusLevelLeft[ZoneID, BusID] = new GainControl();
            controller.ZoneMixerBusLevelRight[ZoneID, BusID] = new GainControl();
            controller.ZoneMixerBusMuteLeft[ZoneID, BusID] = new MuteControl();
            controller.ZoneMixerBusMuteRight[ZoneID, BusID] = new MuteControl();

            LevelLeft = controller.ZoneMixerBusLevelLeft[ZoneID, BusID];
            LevelRight = controller.ZoneMixerBusLevelRight[ZoneID, BusID];
            MuteLeft = controller.ZoneMixerBusMuteLeft[ZoneID, BusID];
            MuteRight = controller.ZoneMixerBusMuteRight[ZoneID, BusID];

            isInitialized = true;
        }

        /// <summary>
        /// Each add and remove dereferences a control, so subscribing before Initialize succeeds
        /// fails. The one lock serialises changes to all of these events.
        /// </summary>
        public event EventHandler<SimplShortEventArgs> LevelLeftChanged { add { lock (eventLock) LevelLeft.ValueChanged += value; } remove { lock (eventLock) LevelLeft.ValueChanged -= value; } }
        public event EventHandler<SimplStringEventArgs> LevelLeftTextChanged { add { lock (eventLock) LevelLeft.ValueReadingChanged += value; } remove { lock (eventLock) LevelLeft.ValueReadingChanged -= value; } }
        public void IncreaseLeft() { if (CheckInitialized()) LevelLeft.Increase(); }
        public void DecreaseLeft() { if (CheckInitialized()) LevelLeft.Decrease(); }
        public void StopLeft() { if (CheckInitialized()) LevelLeft.Stop(); }
        public void SetLevelLeft(short level) { if (CheckInitialized()) LevelLeft.SetGain(level); }
        public event EventHandler<SimplShortEventArgs> LevelRightChanged { add { lock (eventLock) LevelRight.ValueChanged += value; } remove { lock (eventLock) LevelRight.ValueChanged -= value; } }
        public event EventHandler<SimplStringEventArgs> LevelRightTextChanged { add { lock (eventLock) LevelRight.ValueReadingChanged += value; } remove { lock (eventLock) LevelRight.ValueReadingChanged -= value; } }
        public void IncreaseRight() { if (CheckInitialized()) LevelRight.Increase(); }
        public void DecreaseRight() { if (CheckInitialized()) LevelRight.Decrease(); }
        public void StopRight() { if (CheckInitialized()) LevelRight.Stop(); }
        public void SetLevelRight(short level) { if (CheckInitialized()) LevelRight.SetGain(level); }
        public event EventHandler<SimplUShortEventArgs> MuteLeftChanged { add { lock (eventLock) MuteLeft.StateChanged += value; } remove { lock (eventLock) MuteLeft.StateChanged -= value; } }
        public void ToggleMuteLeft() { if (CheckInitialized()) MuteLeft.Toggle(); }
        public event EventHandler<SimplUShortEventArgs> MuteRightChanged { add { lock (eventLock) MuteRight.StateChanged += value; } remove { lock (eventLock) MuteRight.StateChanged -= value; } }
        public void ToggleMuteRight() { if (CheckInitialized()) MuteRight.Toggle(); }

        /// <summary>
        /// Returns true only after a successful Initialize; otherwise it logs a warning and the
        /// calling method does nothing.
        /// </summary>
        private bool CheckInitialized()
        {
            if (isInitialized)
                return true;

            LogWarning("MXE5 Mixer Zone Bus Control error: Component not initialized!");

            return false;
        }
    }
}
