/*
 * Wraps one virtual logic slot of a flexible controller as an on/off state. Initialize binds a new
 * ToggleControl into the chosen slot and can register it with a named interlock group. Toggle and
 * SetState drive it after an isInitialized check. The StateChanged event and the debounce and
 * group properties forward straight to the bound control.
 */
using System;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    public class VirtualLogic : LoggingRoot
    {
        private MXE5FlexibleApi controller;
        private bool isInitialized;

        #region Properties
        public ushort BlockID { get; set; }

        /// <summary>
        /// Reads and writes the bound control directly, so it needs vLogic to be set by Initialize
        /// before use.
        /// </summary>
        public int DebounceInterval
        {
            get { return vLogic.DebounceInterval; }
            set { vLogic.DebounceInterval = value; }
        }

        /// <summary>
        /// Writing this only sets the name on the control; joining a group happens through
        /// RegisterInterlockGroup in Initialize.
        /// </summary>
        public string InterlockGroupName
        {
            get { return vLogic.InterlockGroupName; }
            set { vLogic.InterlockGroupName = value; }
        }

        private object eventLock = new object();
        #endregion

        public VirtualLogic() { }

        #region Virtual Logic Controls
        ToggleControl vLogic;
        #endregion

        /// <summary>
        /// Has no check for an earlier call, so calling it again resolves the controller anew and
        /// puts a fresh ToggleControl in the slot.
        /// </summary>
        public void Initialize(ushort controllerID, ushort blockID, string interlockGroup = "None", ushort invertInterlock = 0)
        {
            // Throw out if the controller is invalid.
            controller = MXE5Controllers.GetController(controllerID);
            if (controller == null)
            {
                LogWarning($"MXE5 Virtual Logic Control error: Controller with ID {controllerID} does not exist");
                return;
            }
            // Validate controller and block ID
            if (blockID < 1 || blockID > 100)
            {
                LogWarning($"MXE5 Virtual Logic Control error: Block ID {blockID} is invalid, must be between 1 and {(ushort)(100)}");
                return;
            }
            BlockID = blockID = (ushort)(blockID - 1);

            // Assign the virtual logic object
            controller.VirtualLogic[BlockID] = new ToggleControl();
            vLogic = controller.VirtualLogic[BlockID];

            // Register with Interlock Group if it is not None
            if (!string.IsNullOrEmpty(interlockGroup) && interlockGroup != "None")
            {
                vLogic.RegisterInterlockGroup(interlockGroup);
                vLogic.InvertInterlock = invertInterlock > 0;
            }

            isInitialized = true;
        }

        #region Virtual Logic Actions
        public event EventHandler<SimplUShortEventArgs> StateChanged
        {
            add { lock (eventLock) { vLogic.StateChanged += value; } }
            remove { lock (eventLock) { vLogic.StateChanged -= value; } }
        }

        public void Toggle()
        {
            if (!CheckInitialized())
                return;
            
            vLogic.Toggle();
        }
        
        /// <summary>
        /// 0 calls SetFalse; any other value, such as 1 or 255, calls SetTrue.
        /// </summary>
        public void SetState(ushort value)
        {
            if (!CheckInitialized())
                return;

            if (value == 0)
                vLogic.SetFalse();
            else
                vLogic.SetTrue();
        }
        #endregion

        // Initialization Check
        private bool CheckInitialized()
        {
            if (isInitialized)
                return true;

            LogWarning($"MXE5 Virtual Logic Control error: Component not initialized!");
            return false;
        }
    }
}
