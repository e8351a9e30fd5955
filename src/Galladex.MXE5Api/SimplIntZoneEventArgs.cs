/*
 * Event data adding a 16-bit zone to the inherited channel and signed 32-bit Value, set together.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplIntZoneEventArgs : SimplIntChannelEventArgs
	{
		public UInt16 Zone { get; set; }

		public SimplIntZoneEventArgs() { }

		public SimplIntZoneEventArgs(UInt16 zone, UInt16 channel, Int32 value)
		{
			this.Zone = zone;
			this.Channel = channel;
			this.Value = value;
		}
	}
}
