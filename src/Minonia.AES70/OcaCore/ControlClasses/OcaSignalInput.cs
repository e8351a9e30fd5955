using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Signal Input Class
    /// </summary>
    /// <remarks>
    /// This Class is used to mediate a network input to device signal processing.
    /// </remarks>
    [OcaControlClass]
    public class OcaSignalInput : OcaActuator
    {
        /// <summary>
        /// OCA Class Identification.
        /// </summary>
        /// <remarks>
        /// The value of the class identifier of a class shall not change between versions of a class as long it is 
        /// backwards compatible to all devices of the same class with the same value of class version. If a class is 
        /// not backwards compatible it shall get a new class identifier.
        /// </remarks>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.18", 2);

        /// <summary>
        /// OCA default level.
        /// </summary>
        private const ushort DefLevel = 4;

        /// <summary>
        /// Sets up the local properties of the OCA Device class object. This sets up all the property 
        /// lists for the component.
        /// </summary>
        public OcaSignalInput() : this(null, 0) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway">An instance of a OCP.1 gateway used to send command messages.</param>
        public OcaSignalInput(IOcpGateway gateway) : this(gateway, 0) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway">An instance of a OCP.1 gateway used to send command messages.</param>
        /// <param name="ONo">The object number assigned to this object.</param>
        public OcaSignalInput(IOcpGateway gateway, uint ONo) : base(gateway)
        {
            // This class adds no properties of its own, so it exposes only what OcaActuator
            // provides, addressed by the given object number.
            ClassName = "OcaSignalInput";
            // An object number of 0, as set by the shorter constructors, must be replaced before
            // commands are sent to a real object.
            ObjectNumber.Value = ONo;
        }
    }
}
