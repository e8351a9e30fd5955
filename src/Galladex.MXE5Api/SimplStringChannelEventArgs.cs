/*
 * Event data pairing a 16-bit channel number with the inherited string Value, both set by one
 * constructor.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplStringChannelEventArgs : SimplStringEventArgs
	{
		public UInt16 Channel { get; set; }

		public SimplStringChannelEventArgs() { }

		public SimplStringChannelEventArgs(UInt16 channel, String value)
		{
			this.Channel = channel;
			this.Value = value;
		}
	}
}
