/*
 * Event data pairing a 16-bit channel number with the inherited signed 16-bit Value.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplShortChannelEventArgs : SimplShortEventArgs
	{
		public UInt16 Channel { get; set; }

		public SimplShortChannelEventArgs() { }

		public SimplShortChannelEventArgs(UInt16 channel, Int16 value)
		{
			this.Channel = channel;
			this.Value = value;
		}
	}
}
