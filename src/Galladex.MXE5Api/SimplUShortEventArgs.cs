/*
 * Event data carrying one unsigned 16-bit Value; the empty constructor leaves it zero.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplUShortEventArgs : EventArgs
	{
		public UInt16 Value { get; set; }

		public SimplUShortEventArgs() { }

		public SimplUShortEventArgs(UInt16 value)
		{
			this.Value = value;
		}
	}
}
