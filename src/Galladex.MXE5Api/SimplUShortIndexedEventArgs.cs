/*
 * Event data pairing a 16-bit index number with the inherited unsigned 16-bit Value.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplUShortIndexedEventArgs : SimplUShortEventArgs
	{
		public UInt16 Index { get; set; }

		public SimplUShortIndexedEventArgs() { }

		public SimplUShortIndexedEventArgs(UInt16 index, UInt16 value)
		{
			this.Index = index;
			this.Value = value;
		}
	}
}
