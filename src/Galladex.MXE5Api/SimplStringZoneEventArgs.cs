/*
 * Event data adding a 16-bit zone to the inherited channel and string Value, all three set
 * together.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplStringZoneEventArgs : SimplStringChannelEventArgs
	{
		public UInt16 Zone { get; set; }

		public SimplStringZoneEventArgs() { }

		public SimplStringZoneEventArgs(UInt16 zone, UInt16 channel, String value)
		{
			this.Zone = zone;
			this.Channel = channel;
			this.Value = value;
		}
	}
}
