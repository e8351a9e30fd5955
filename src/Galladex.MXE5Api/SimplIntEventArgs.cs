/*
 * Event data carrying one signed 32-bit Value; the empty constructor leaves it zero.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplIntEventArgs : EventArgs
	{
		public Int32 Value { get; set; }

		public SimplIntEventArgs() { }

		public SimplIntEventArgs(Int32 value)
		{
			this.Value = value;
		}
	}
}
