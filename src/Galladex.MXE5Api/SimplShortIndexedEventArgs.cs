/*
 * Event data pairing a 16-bit index number with the inherited signed 16-bit Value.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplShortIndexedEventArgs : SimplShortEventArgs
	{
		public UInt16 Index { get; set; }

		public SimplShortIndexedEventArgs() { }

		public SimplShortIndexedEventArgs(UInt16 index, Int16 value)
		{
			this.Index = index;
			this.Value = value;
		}
	}
}
