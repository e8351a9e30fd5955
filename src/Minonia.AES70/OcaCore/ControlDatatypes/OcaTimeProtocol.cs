using System.ComponentModel;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
	/// <summary>
	/// Specifies any time distribution protocol
	/// for a Time Source Object.
	/// </summary>
	public enum OcaTimeProtocol
	{
		/// <summary>
		/// N/A.
		/// </summary>
		[Description("Undefined")]
		Undefined = 0,

		/// <summary>
		/// No protocol.
		/// </summary>
		[Description("None")]
		None = 1,

		/// <summary>
		/// A proprietary protocol not based on standards.
		/// The specific protocol must be specified separately
		/// by the manufacturer of the device.
		/// </summary>
		[Description("Private")]
		Private = 2,

		/// <summary>
		/// Network Time Protocol
		/// </summary>
		[Description("Network Time Protocol")]
		NTP = 3,

		/// <summary>
		/// Simple Network Time Protocol
		/// </summary>
		[Description("Simple Network Time Protocol")]
		SNTP = 4,

		/// <summary>
		/// Precision Time Protocol - IEEE 1588 (2002)
		/// </summary>
		[Description("PTP (IEEE 1588 2002)")]
		IEEE1588_2002 = 5,

		/// <summary>
		/// Precision Time Protocol - IEEE 1588 (2008)
		/// </summary>
		[Description("PTP (IEEE 1588 2008)")]
		IEEE1588_2008 = 6,

		/// <summary>
		/// IEEE 802.1as Audio Video Bridging time protocol
		/// </summary>
		[Description("AVB (IEEE 802.1as)")]
		IEEE_AVB = 7,

		/// <summary>
		/// AES protocol for synchronizing audio digital tranmissions
		/// </summary>
		[Description("AES11")]
		AES11 = 8,

		/// <summary>
		/// GenLock
		/// </summary>
		[Description("GenLock")]
		GenLock = 9,
	}
}
