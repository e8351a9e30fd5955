/*
 * Event data pairing a 16-bit channel number with the inherited signed 32-bit Value.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplIntChannelEventArgs : SimplIntEventArgs
	{
		public UInt16 Channel { get; set; }

		public SimplIntChannelEventArgs() { }

		public SimplIntChannelEventArgs(UInt16 channel, Int32 value)
		{
			this.Channel = channel;
			this.Value = value;
		}
	}
}
