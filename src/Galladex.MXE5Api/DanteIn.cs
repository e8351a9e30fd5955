/*
 * Wraps one pilot block of a fixed-configuration controller as a pilot-bypass toggle plus a
 * derived pilot-detection state. Initialize looks up the controller and puts a new ToggleControl
 * and BooleanSensorControl into that block's slots. It keeps references to both and hooks their
 * StateChanged events. When either control changes, UpdateDetectionState folds both into one
 * number and raises PilotDetectionChanged. Initialize must succeed before the bypass event or
 * toggle is used, because both go through the stored controls.
 */
using System;
using Minonia.Utilities;
using Minonia.AES70.OcaCore.ControlClasses;

namespace Galladex.MXE5Api
{
    public class DanteIn : LoggingRoot
    {
        /// <summary>
        /// Assigned before the range check below, so a rejected block number can leave this set
        /// while isInitialized stays false.
        /// </summary>
        private MXE5FixedApi controller;
        private bool isInitialized;
        private ToggleControl PilotBypass;
        private BooleanSensorControl PilotDetection;
        private object eventLock = new object();

        #region Properties
        public ushort BlockID { get; set; } = 1;
        #endregion

        public DanteIn() { }

        public void Initialize(ushort controllerID, ushort blockID)
        {
            if (isInitialized)
                return;

            // Throws out if the controller is invalid.
            controller = (MXE5FixedApi)MXE5Controllers.GetController(controllerID);
            if (controller == null)
            {
                LogWarning($"MXE5 Dante Input Control error: Controller with ID {controllerID} does not exist.");
                return;
            }

            // Validate controller and block ID
            if (blockID < 1 || blockID > 24)
            {
                LogWarning($"MXE5 Dante Input Control error: Block ID {blockID} is invalid, must be between 1 and {24}");
                return;
            }

            // Set the block ID
            BlockID = blockID = (ushort)(blockID - 1);
            // Marks the controller as needing its fixed configuration before this block's slots
            // are filled.
            controller.RequiresFixedConfig = true;
            controller.DantePilotBypass[BlockID] = new ToggleControl();
            controller.DantePilotDetection[BlockID] = new BooleanSensorControl();


            // Point input to DSP input block
            PilotBypass = controller.DantePilotBypass[BlockID];
            PilotBypass.StateChanged += HandleBypassStateChanged;
            PilotDetection = controller.DantePilotDetection[BlockID];
            PilotDetection.StateChanged += HandleDetectionStateChanged;

            isInitialized = true;
        }

        // Dante In Events and Actions
        public event EventHandler<SimplUShortEventArgs> PilotBypassChanged
        {
            // Handlers go straight onto the bypass control's own event, so this accessor needs
            // PilotBypass to be set by a successful Initialize first.
            add { lock (eventLock) { PilotBypass.StateChanged += value; } }
            remove { lock (eventLock) { PilotBypass.StateChanged -= value; } }
        }

        public void TogglePilotBypass()
        {
            if (!CheckInitialized())
                return;

            PilotBypass.Toggle();
        }

        public event EventHandler<SimplUShortEventArgs> PilotDetectionChanged;

        protected virtual void OnPilotDetectionChanged(SimplUShortEventArgs e)
        {
            // Quick exit when nobody listens; the copy taken under eventLock is tested again
            // because a handler can be removed between the two reads.
            if (PilotDetectionChanged == null)
                return;

            EventHandler<SimplUShortEventArgs> handler = null;
            lock (eventLock)
            {
                handler = PilotDetectionChanged;
            }
            if (handler != null)
                EventMarshaller.Marshall(handler, this, e);
        }


        private void HandleBypassStateChanged(object sender, SimplUShortEventArgs e)
        {
            UpdateDetectionState();
        }

        private void HandleDetectionStateChanged(object sender, SimplUShortEventArgs e)
        {
            UpdateDetectionState();
        }

        /// <summary>
        /// Result is 0 when the bypass control is not subscribed or its setting is true, 1 when
        /// bypass is off and the sensor reads true, and 2 when it reads false. Example: subscribed,
        /// Setting false, Reading false gives 2. It is raised on each change of either control,
        /// even when the number stays the same.
        /// </summary>
        private void UpdateDetectionState()
        {
            ushort detectionState = 0;
            if (PilotBypass.Control.IsSubscribed == true && PilotBypass.Control.Setting == false)
            {
                if (PilotDetection.Control.Reading == true)
                    detectionState = 1;
                else
                    detectionState = 2;
            }
            OnPilotDetectionChanged(new SimplUShortEventArgs(detectionState));
        }

        // Control Initialization Check
        private bool CheckInitialized()
        {
            if (isInitialized)
                return true;

            LogWarning($"MXE5 Dante Input Control error: Control not initialized!");
            return false;
        }
    }
}
