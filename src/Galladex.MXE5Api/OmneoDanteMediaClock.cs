using Minonia.AES70.OcaCore;
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.OcaCore.ControlDatatypes;
using System;

namespace Galladex.MXE5Api
{
	/// <summary>
	/// Represents a control class that governs an OmneoDanteMediaClock object, which defines parameters that
	/// pertain to Omneo Dante media clock behavior.
	/// </summary>
	[OcaControlClass]
	public class OmneoDanteMediaClock : OcaMediaClock
	{
		/// <summary>
		/// Leaves the object without a gateway and with object number 0 until one is assigned.
		/// </summary>
		public OmneoDanteMediaClock()
			: this(null, 0) { }

		public OmneoDanteMediaClock(IOcpGateway gateway)
			: this(gateway, 0) { }

		/// <summary>
		/// ONo is written into the inherited ObjectNumber after the base constructor has run with
		/// the gateway.
		/// </summary>
		public OmneoDanteMediaClock(IOcpGateway gateway, UInt32 ONo)
			: base(gateway)
		{
			// Set after base construction so it overrides any class name the base constructor
			// assigned.
			ClassName = "OmneoDanteMediaClock";
			ObjectNumber.Value = ONo;
		}

		/// <summary>
		/// Contains the class identification designating the OmneoDanteMediaClock object class and version.
		/// </summary>
		public static readonly OcaClassIdentification ClassIdentification =
			new OcaClassIdentification("1.2.6.65535.0.7236.1", 2);
	}
}
