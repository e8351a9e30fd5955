/*
 * Event data carrying one unsigned 32-bit Value; the empty constructor leaves it zero.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplUIntEventArgs : EventArgs
	{
		public UInt32 Value { get; set; }

		public SimplUIntEventArgs() { }

		public SimplUIntEventArgs(UInt32 value)
		{
			this.Value = value;
		}
	}
}
