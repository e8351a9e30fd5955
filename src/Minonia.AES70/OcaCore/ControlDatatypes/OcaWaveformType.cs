/*
 * Lists waveform kinds, numbered implicitly from None = 0 to PolarityTest = 7.
 */
namespace Minonia.AES70.OcaCore.ControlDatatypes
{
	public enum OcaWaveformType : int
	{
		None,
		DC,
		Sine,
		Square,
		Impule,
		NoisePink,
		NoiseWhite,
		PolarityTest

	};

}
