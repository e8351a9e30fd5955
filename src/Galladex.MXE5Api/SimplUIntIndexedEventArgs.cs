/*
 * Event data pairing a 16-bit index number with the inherited unsigned 32-bit Value.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplUIntIndexedEventArgs : SimplUIntEventArgs
	{
		public UInt16 Index { get; set; }

		public SimplUIntIndexedEventArgs() { }

		public SimplUIntIndexedEventArgs(UInt16 index, UInt32 value)
		{
			this.Index = index;
			this.Value = value;
		}
	}
}
