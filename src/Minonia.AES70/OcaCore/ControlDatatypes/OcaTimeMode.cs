using System.ComponentModel;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
	/// <summary>
	/// Specifies a time mode for a playback source object.
	/// </summary>
	public enum OcaTimeMode
	{
		/// <summary>
		/// Use the time distribution protocol time
		/// e.g. the time of day (time of day time).
		/// </summary>
		[Description("Absolute")]
		Absolute = 1,

		/// <summary>
		/// Use an arbitrary starting time, e.g. zero.
		/// </summary>
		[Description("Relative")]
		Relative = 2,
	}
}
