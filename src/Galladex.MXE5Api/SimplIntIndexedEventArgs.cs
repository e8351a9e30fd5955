/*
 * Event data pairing a 16-bit index number with the inherited signed 32-bit Value.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplIntIndexedEventArgs : SimplIntEventArgs
	{
		public UInt16 Index { get; set; }

		public SimplIntIndexedEventArgs() { }

		public SimplIntIndexedEventArgs(UInt16 index, Int32 value)
		{
			this.Index = index;
			this.Value = value;
		}
	}
}
