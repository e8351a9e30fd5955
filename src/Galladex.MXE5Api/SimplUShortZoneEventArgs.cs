/*
 * Event data adding a 16-bit zone to the inherited channel and unsigned 16-bit Value, set
 * together.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplUShortZoneEventArgs : SimplUShortChannelEventArgs
	{
		public UInt16 Zone { get; set; }

		public SimplUShortZoneEventArgs() { }

		public SimplUShortZoneEventArgs(UInt16 zone, UInt16 channel, UInt16 value)
		{
			this.Zone = zone;
			this.Channel = channel;
			this.Value = value;
		}
	}
}
