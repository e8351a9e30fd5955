/*
 * Event data pairing a 16-bit index number with the inherited string Value, set together.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplStringIndexedEventArgs : SimplStringEventArgs
	{
		public UInt16 Index { get; set; }

		public SimplStringIndexedEventArgs() { }

		public SimplStringIndexedEventArgs(UInt16 index, String value)
		{
			this.Index = index;
			this.Value = value;
		}
	}
}
