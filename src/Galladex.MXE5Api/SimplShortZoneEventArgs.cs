/*
 * Event data adding a 16-bit zone to the inherited channel and signed 16-bit Value, all set
 * together.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplShortZoneEventArgs : SimplShortChannelEventArgs
	{
		public UInt16 Zone { get; set; }

		public SimplShortZoneEventArgs() { }

		public SimplShortZoneEventArgs(UInt16 zone, UInt16 channel, Int16 value)
		{
			this.Zone = zone;
			this.Channel = channel;
			this.Value = value;
		}
	}
}
