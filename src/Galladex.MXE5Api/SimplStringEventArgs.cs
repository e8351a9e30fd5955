/*
 * Event data carrying one string Value; the empty constructor leaves it null.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplStringEventArgs : EventArgs
	{
		public String Value { get; set; }

		public SimplStringEventArgs() { }

		public SimplStringEventArgs(String value)
		{
			this.Value = value;
		}
	}
}
