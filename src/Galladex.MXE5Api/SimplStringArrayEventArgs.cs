/*
 * Event data carrying a whole string array as Value; the empty constructor leaves it null.
 */
using System;

namespace Galladex.MXE5Api
{
	public class SimplStringArrayEventArgs : EventArgs
	{
		public String[] Value { get; set; }

		public SimplStringArrayEventArgs() { }

		public SimplStringArrayEventArgs(String[] value)
		{
			this.Value = value;
		}
	}
}
