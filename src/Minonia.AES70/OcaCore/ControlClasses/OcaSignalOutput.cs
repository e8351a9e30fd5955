using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Signal Output Class
    /// </summary>
    /// <remarks>
    /// This Class is used to mediate device signal processing to a network signal output.
    /// </remarks>
    [OcaControlClass]
    public class OcaSignalOutput : OcaActuator
    {
        /// <summary>
        /// OCA Class Identification.
        /// </summary>
        /// <remarks>
        /// The value of the class identifier of a class shall not change between versions of a class as long it is 
        /// backwards compatible to all devices of the same class with the same value of class version. If a class is 
        /// not backwards compatible it shall get a new class identifier.
        /// </remarks>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.19", 2);

        /// <summary>
        /// OCA default level.
        /// </summary>
        private const ushort DefLevel = 4;

        /// <summary>
        /// Sets up the local properties of the OCA Device class object. This sets up all the property 
        /// lists for the component.
        /// </summary>
        public OcaSignalOutput() : this(null, 0) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway">An instance of a OCP.1 gateway used to send command messages.</param>
        public OcaSignalOutput(IOcpGateway gateway) : this(gateway, 0) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway">An instance of a OCP.1 gateway used to send command messages.</param>
        /// <param name="ONo">The object number assigned to this object.</param>
        public OcaSignalOutput(IOcpGateway gateway, uint ONo) : base(gateway)
        {
            // Like OcaSignalInput, this class adds nothing beyond OcaActuator except its class
            // name and identification.
            ClassName = "OcaSignalOutput";
            // The parameterless and gateway-only constructors leave the object number at 0, so it
            // must be assigned before use.
            ObjectNumber.Value = ONo;
        }
    }
}
