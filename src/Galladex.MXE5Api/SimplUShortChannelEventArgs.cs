/*
 * Event data pairing a 16-bit channel number with the inherited unsigned 16-bit Value, set
 * together.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplUShortChannelEventArgs : SimplUShortEventArgs
	{
		public UInt16 Channel { get; set; }

		public SimplUShortChannelEventArgs() { }

		public SimplUShortChannelEventArgs(UInt16 channel, UInt16 value)
		{
			this.Channel = channel;
			this.Value = value;
		}
	}
}
