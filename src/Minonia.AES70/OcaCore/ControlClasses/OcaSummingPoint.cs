using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Summing Point class 
    /// </summary>
    /// <remarks>
    /// The Summing Point Class is a simple Class that sums multiple inputs and has one output and thus allows
    /// signals to be mixed together, and power to be background-monitored at a point on a network. A Signal Point 
    /// Group object can provide a base set of monitoring functionality.
    /// </remarks>
    [OcaControlClass]
    public class OcaSummingPoint : OcaActuator
    {
        /// <summary>
        /// OCA Class Identification.
        /// </summary>
        /// <remarks>
        /// The value of the class identifier of a class shall not change between versions of a class as long it is 
        /// backwards compatible to all devices of the same class with the same value of class version. If a class is 
        /// not backwards compatible it shall get a new class identifier.
        /// </remarks>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.22", 2);

        /// <summary>
        /// OCA default level.
        /// </summary>
        private const ushort DefLevel = 4;

        /// <summary>
        /// Sets up the local properties of the OCA Device class object. This sets up all the property 
        /// lists for the component.
        /// </summary>
        public OcaSummingPoint() : this(null, 0) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway">An instance of a OCP.1 gateway used to send command messages.</param>
        public OcaSummingPoint(IOcpGateway gateway) : this(gateway, 0) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway">An instance of a OCP.1 gateway used to send command messages.</param>
        /// <param name="ONo">The object number assigned to this object.</param>
        public OcaSummingPoint(IOcpGateway gateway, uint ONo) : base(gateway)
        {
            // This class declares no properties or methods, so everything it can read or set on
            // the device comes from OcaActuator.
            ClassName = "OcaSummingPoint";
            // The object number is stored on the base class; the shorter constructors set it to 0,
            // which has to be replaced before the object addresses a device.
            ObjectNumber.Value = ONo;
        }
    }
}
