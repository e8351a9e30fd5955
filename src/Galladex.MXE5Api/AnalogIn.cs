using Minonia.Utilities;
using System;

namespace Galladex.MXE5Api
{
    public class AnalogIn : LoggingRoot
    {
        MXE5FixedApi controller;
        bool isInitialized;

        GainControl Level;
        ToggleControl Phantom;
        ToggleControl PilotBypass;
        BooleanSensorControl PilotDetection;

        object eventLock = new object();

        #region properties
        /// <summary>
        /// Block ID in range of 1 to 12
        /// </summary>
        public ushort BlockID { get; set; } = 1;

        /// <summary>
        /// Set auto repeat is on off. Any nonzero value enables auto repeat.
        /// </summary>
        public int AutoRepeat
        {
            get { return Level.Ramper.AutoRepeat ? 1 : 0; }
            set { Level.Ramper.AutoRepeat = value > 0; }
        }
        /// <summary>
        /// Set auto repeat delay. Minimum is 20 ms. Values in between 0 and 19 will be set to 20.
        /// Negative values are set to 0.
        /// </summary>
        public int AutoRepeatDelay
        {
            get { return Level.Ramper.AutoRepeatDelay; }
            set { Level.Ramper.AutoRepeatDelay = value; }
        }
        /// <summary>
        /// Sets the auto repeat interval. Minimum is 20 ms. Values in between 0 and 19 will be set to 20.
		/// Negative values are set to 0.
        /// </summary>
        public int AutoRepeatInterval
        {
            get { return Level.Ramper.AutoRepeatInterval; }
            set { Level.Ramper.AutoRepeatInterval = value; }
        }
		/// <summary>
		/// Gets or sets the starting value.
		/// </summary>
		public int ValueFrom
		{
			get { return Level.Ramper.ValueFrom; }
			set { Level.Ramper.ValueFrom = value; }
		}
		/// <summary>
		/// Gets or sets the value to limit.
		/// </summary>
		public int ValueTo
		{
			get { return Level.Ramper.ValueTo; }
			set { Level.Ramper.ValueTo = value; }
		}
		/// <summary>
		/// Gets or sets the value to ramp with each trigger.
		/// Must be at least 1. Zero or negative values are set to 1.
		/// </summary>
		public int ValueStep
		{
			get { return Level.Ramper.ValueStep; }
			set { Level.Ramper.ValueStep = value; }
		}
        #endregion
        /// <summary>
        /// No argument constructor for passing control to subpanel code
        /// </summary>
        public AnalogIn()
        {

        }

        public void Initialize(ushort controllerID, ushort blockID)
        {
            // Initialize runs once; a failed attempt leaves the flag clear, so it can be called
            // again.
            if (isInitialized) return;

            controller = (MXE5FixedApi)MXE5Controllers.GetController(controllerID);

            if (controller == null)
            {
                LogWarning(string.Format("MXE5 Analog Input Control error: Controller with ID {0} does not exist.", controllerID));
                return;
            }

            // BlockID is one-based here and converted to the zero-based array index below.
            if (blockID < 1 || blockID > 12)
            {
                LogWarning(string.Format("MXE5 Analog Input Control error: Block ID {0} is invalid, must be between 1 and {1}", blockID, 12));
                return;
            }

            // After this the BlockID property holds the zero-based index, not the value that was
            // passed in.
            BlockID = blockID = (ushort)(blockID - 1);
            controller.RequiresFixedConfig = true;

            // New controls replace whatever sits in the controller slots, so a second instance for
            // the same block takes over that slot.
            controller.AnalogGain[BlockID] = new GainControl();
            controller.AnalogPhantom[BlockID] = new ToggleControl();
            controller.AnalogPilotBypass[BlockID] = new ToggleControl();
            controller.AnalogPilotDetection[BlockID] = new BooleanSensorControl();

            Level = controller.AnalogGain[BlockID];
            Phantom = controller.AnalogPhantom[BlockID];
            PilotBypass = controller.AnalogPilotBypass[BlockID];
			PilotBypass.StateChanged += HandleBypassStateChanged;
            PilotDetection = controller.AnalogPilotDetection[BlockID];
			PilotDetection.StateChanged += HandleDetectionStateChanged;

			// Gain ramping is limited to 0..60 by default, replacing the ramper's -80..10; set
			// limits after Initialize or they are overwritten.
			ValueFrom = 0;
			ValueTo = 60;

			isInitialized = true;
        }

		#region Level

		/// <summary>
		/// Event raised when Level changes
		/// </summary>
		public event EventHandler<SimplShortEventArgs> LevelChanged
        {
			// Subscribing before Initialize throws, because Level is still null.
			add { lock (eventLock) { Level.ValueChanged += value; } }
			remove { lock (eventLock) { Level.ValueChanged -= value; } }
		}

		/// <summary>
		/// Event raised when Level text changes, (human readable string, e.g. 6 dB)
		/// </summary>
		public event EventHandler<SimplStringEventArgs> LevelTextChanged
        {
			add { lock (eventLock) { Level.ValueReadingChanged += value; } }
			remove { lock (eventLock) { Level.ValueReadingChanged -= value; } }
		}

		/// <summary>
		/// Steps the level up
		/// </summary>
		public void Increase() { if (CheckInitialized()) Level.Increase(); }

		/// <summary>
		/// Steps the level down
		/// </summary>
		public void Decrease() { if (CheckInitialized()) Level.Decrease(); }

		/// <summary>
		/// Stops ramping of level.
		/// </summary>
		public void Stop() { if (CheckInitialized()) Level.Stop(); }

		/// <summary>
		/// Sets the level
		/// </summary>
		/// <param name="level">short value, range determined by range of OCA control</param>
		public void SetLevel(short level) { if (CheckInitialized()) Level.SetGain(level); }

		#endregion

		#region Phantom

		/// <summary>
		/// Phantom subscription event. Fires when the phantom state is changed.
		/// </summary>
		public event EventHandler<SimplUShortEventArgs> PhantomChanged
        {
			add { lock (eventLock) { Phantom.StateChanged += value; } }
			remove { lock (eventLock) { Phantom.StateChanged -= value; } }
		}

		/// <summary>
		/// Toggles the phantom.
		/// </summary>
		public void TogglePhantom() { if (CheckInitialized()) Phantom.Toggle(); }

		#endregion

		#region Pilot Bypass

		/// <summary>
		/// PilotBypass subscription event. Fires when the pilot mode changes.
		/// </summary>
		public event EventHandler<SimplUShortEventArgs> PilotBypassChanged
        {
			add { lock (eventLock) { PilotBypass.StateChanged += value; } }
			remove { lock (eventLock) { PilotBypass.StateChanged -= value; } }
		}

		/// <summary>
		/// Toggles the pilot bypass.
		/// </summary>
		public void TogglePilotBypass() { if (CheckInitialized()) PilotBypass.Toggle(); }

		#endregion

		#region Pilot Detection

		/// <summary>
		/// Pilot detection subscription event. Returns a state value.
		/// State 0: unknown or not applicable.
		/// State 1: Bypass off/pilot detected.
		/// State 2: Bypass off/no pilot detected.
		/// </summary>
		public event EventHandler<SimplUShortEventArgs> PilotDetectionChanged;

		protected virtual void OnPilotDetectionChanged(SimplUShortEventArgs e)
		{
			// The early null check only skips work; the copy taken under the lock is the one that
			// gets invoked.
			if (PilotDetectionChanged == null) return;
			EventHandler<SimplUShortEventArgs> handler = null;
			lock (eventLock) { handler = PilotDetectionChanged; }
			if (handler != null) EventMarshaller.Marshall(handler, this, e); 
		}

		/// <summary>
		/// Bypass changes also change what the detection state means, so both sources recompute it.
		/// </summary>
		private void HandleBypassStateChanged(object sender, SimplUShortEventArgs e)
		{
			UpdateDetectionState();
		}

		private void HandleDetectionStateChanged(object sender, SimplUShortEventArgs e)
		{
			UpdateDetectionState();
		}

		private void UpdateDetectionState()
		{
			ushort value = 0;

			// pilot bypass must be OFF to check detection
			if (PilotBypass.Control.IsSubscribed && PilotBypass.Control.Setting == false)
			{
				if (PilotDetection.Control.Reading == true)
					value = 1;
				else
					value = 2;
			}

			OnPilotDetectionChanged(new SimplUShortEventArgs(value));
		}

		#endregion

		bool CheckInitialized()
		{
			if (isInitialized) return true;
			LogWarning("MXE5 Analog Input Control error: Control not initialized!");
			return false;
		}
    }
}
