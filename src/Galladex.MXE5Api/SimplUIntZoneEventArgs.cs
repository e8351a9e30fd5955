/*
 * Event data adding a 16-bit zone to the inherited channel and unsigned 32-bit Value, set
 * together.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplUIntZoneEventArgs : SimplUIntChannelEventArgs
	{
		public UInt16 Zone { get; set; }

		public SimplUIntZoneEventArgs() { }

		public SimplUIntZoneEventArgs(UInt16 zone, UInt16 channel, UInt32 value)
		{
			this.Zone = zone;
			this.Channel = channel;
			this.Value = value;
		}
	}
}
