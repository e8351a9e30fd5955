/*
 * Event data pairing a 16-bit channel number with the inherited unsigned 32-bit Value.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplUIntChannelEventArgs : SimplUIntEventArgs
	{
		public UInt16 Channel { get; set; }

		public SimplUIntChannelEventArgs() { }

		public SimplUIntChannelEventArgs(UInt16 channel, UInt32 value)
		{
			this.Channel = channel;
			this.Value = value;
		}
	}
}
