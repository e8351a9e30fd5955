namespace Minonia.AES70.OcaCore.ControlDatatypes
{
	/// <summary>
	/// List of available units of measure for any property that specifies a units field.
	/// </summary>
	public enum OcaUnitOfMeasure
	{
		/// <summary>
		/// No unit
		/// </summary>
		None = 0,

		/// <summary>
		/// Hertz
		/// </summary>
		Hertz = 1,

		/// <summary>
		/// DegreeCelsius
		/// </summary>
		DegreeCelsius = 2,

		/// <summary>
		/// Volt
		/// </summary>
		Volt = 3,

		/// <summary>
		/// Ampere
		/// </summary>
		Ampere = 4,

		/// <summary>
		/// Ohm
		/// </summary>
		Ohm = 5,
	}
}
