/*
 * Wraps one virtual analog slot of a flexible controller as a rampable value. Initialize resolves
 * the controller and checks the 1-based slot number against 1 to 100. It puts a new RamperControl
 * into that slot and binds it here. The ramp properties and the value events forward straight to
 * that control, so they need a successful Initialize. Increase, Decrease, Stop and SetValue check
 * isInitialized and log a warning instead of acting when it is false. Unlike the fixed-block
 * wrappers, this one does not set RequiresFixedConfig.
 */
using System;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    public class VirtualAnalog : LoggingRoot
    {
        /// <summary>
        /// Typed as MXE5FlexibleApi and assigned with no cast, so GetController's result is used as
        /// it comes.
        /// </summary>
        private MXE5FlexibleApi controller;
        private bool isInitialized;

        #region Virtual Analog Controls
        RamperControl vAnalog;
        #endregion
        #region Properties
        public ushort BlockID { get; set; } = 1;

        /// <summary>
        /// Positive values enable auto-repeat and zero or below disable it; the getter returns 1 or
        /// 0.
        /// </summary>
        public int AutoRepeat
        {
            get { return vAnalog.Ramper.AutoRepeat ? 1 : 0; }
            set { vAnalog.Ramper.AutoRepeat = value > 0; }
        }

        public int AutoRepeatDelay
        {
            get { return vAnalog.Ramper.AutoRepeatDelay; }
            set { vAnalog.Ramper.AutoRepeatDelay = value; }
        }

        public int AutoRepeatInterval
        {
            get { return vAnalog.Ramper.AutoRepeatInterval; }
            set { vAnalog.Ramper.AutoRepeatInterval = value; }
        }

        public int ValueFrom
        {
            get { return vAnalog.Ramper.ValueFrom; }
            set { vAnalog.Ramper.ValueFrom = value; }
        }

        public int ValueTo
        {
            get { return vAnalog.Ramper.ValueTo; }
            set { vAnalog.Ramper.ValueTo = value; }
        }

        public int ValueStep
        {
            get { return vAnalog.Ramper.ValueStep; }
            set { vAnalog.Ramper.ValueStep = value; }
        }

        private object eventLock = new object();
        #endregion

        public VirtualAnalog() { }

        public void Initialize(ushort controllerID, ushort blockID)
        {
            if (isInitialized)
                return;

            // Throw out if the controller is invalid.
            controller = MXE5Controllers.GetController(controllerID);
            if (controller == null)
            {
                LogWarning($"MXE5 Virtual Analog Control error: Controller with ID {controllerID} does not exist.");
                return;
            }

            // Validate controller and block ID
            if (blockID < 1 || blockID > 100)
            {
                LogWarning($"MXE5 Virtual Analog Control error: Block ID {blockID} is invalid, must be between 1 and {100}");
                return;
            }

            // Example: slot 100 becomes index 99, and BlockID then holds 99.
            BlockID = blockID = (ushort)(blockID - 1);
            // Replaces any control already in the slot, so only the wrapper initialized last
            // shares the slot's current instance.
            controller.VirtualAnalog[BlockID] = new RamperControl();
            vAnalog = controller.VirtualAnalog[BlockID];

            isInitialized = true;
        }

        #region Virtual Analog Actions
        public event EventHandler<SimplShortEventArgs> ValueChanged
        {
            add { lock (eventLock) { vAnalog.ValueChanged += value; } }
            remove { lock (eventLock) { vAnalog.ValueChanged -= value; } }
        }
        public event EventHandler<SimplStringEventArgs> ValueTextChanged
        {
            add { lock (eventLock) { vAnalog.ValueReadingChanged += value; } }
            remove { lock (eventLock) { vAnalog.ValueReadingChanged -= value; } }
        }

        public void Increase()
        {
            if (!CheckInitialized())
                return;

            vAnalog.Increase();
        }

        public void Decrease()
        {
            if (!CheckInitialized())
                return;

            vAnalog.Decrease();
        }

        public void Stop()
        {
            if (!CheckInitialized())
                return;

            vAnalog.Stop();
        }
        
        /// <summary>
        /// The short goes straight to SetValue; ValueFrom and ValueTo are not applied in this
        /// method.
        /// </summary>
        public void SetValue(short value)
        {
            if (!CheckInitialized())
                return;

            vAnalog.SetValue(value);
        }
        #endregion

        // Control Initialization Check
        private bool CheckInitialized()
        {
            if (isInitialized)
                return true;

            LogWarning($"MXE5 Virtual Analog Control error: Component not initialized!");
            return false;
        }
    }
}
