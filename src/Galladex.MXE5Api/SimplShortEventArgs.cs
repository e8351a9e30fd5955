/*
 * Event data carrying one signed 16-bit Value; the empty constructor leaves it zero.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplShortEventArgs : EventArgs
	{
		public Int16 Value { get; set; }

		public SimplShortEventArgs() { }

		public SimplShortEventArgs(Int16 value)
		{
			this.Value = value;
		}
	}
}
