namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Defines object numbers assigned to instances of standard managers.
    /// </summary>
    public static class OcaManagerDefaultObjectNumbers
    {
        /// <summary>
        /// Defines the object number assigned to the device manager, if present.
        /// </summary>
        public static readonly OcaONo DeviceManager = new OcaONo(1);

        /// <summary>
        /// Defines the object number assigned to the security manager, if present.
        /// </summary>
        public static readonly OcaONo SecurityManager = new OcaONo(2);

        /// <summary>
        /// Defines the object number assigned to the firmware manager, if present.
        /// </summary>
        public static readonly OcaONo FirmwareManager = new OcaONo(3);

        /// <summary>
        /// Defines the object number assigned to the subscription manager, if present.
        /// </summary>
        public static readonly OcaONo SubscriptionManager = new OcaONo(4);

        /// <summary>
        /// Defines the object number assigned to the Power Manager, if present.
        /// </summary>
        public static readonly OcaONo PowerManager = new OcaONo(5);

        /// <summary>
        /// Defines the object number assigned to the Network Manager, if present.
        /// </summary>
        public static readonly OcaONo NetworkManager = new OcaONo(6);

        /// <summary>
        /// Defines the object number assigned to the Media Clock Manager, if present.
        /// </summary>
        public static readonly OcaONo MediaClockManager = new OcaONo(7);

        /// <summary>
        /// Defines the object number assigned to the Library Manager, if present.
        /// </summary>
        public static readonly OcaONo LibraryManager = new OcaONo(8);

        /// <summary>
        /// Defines the object number assigned to the Audio Processing Manager, if present.
        /// </summary>
        public static readonly OcaONo AudioProcessingManager = new OcaONo(9);

        /// <summary>
        /// Defines the object number assigned to the Device Time Manager, if present.
        /// </summary>
        public static readonly OcaONo DeviceTimeManager = new OcaONo(10);

        /// <summary>
        /// Defines the object number assigned to the task manager, if present.
        /// </summary>
        public static readonly OcaONo TaskManager = new OcaONo(11);

        /// <summary>
        /// Defines the object number assigned to the coding manager, if present.
        /// </summary>
        public static readonly OcaONo CodingManager = new OcaONo(12);

        /// <summary>
        /// Defines the object ID number of the Diagnostic Manager instance in a device that implements it.
        /// </summary>
        public static readonly OcaONo DiagnosticManager = new OcaONo(13);
    }
}
