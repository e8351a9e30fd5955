/*
 * Contract for a value that reports an encoded size and encodes itself to bytes.
 */
namespace Minonia.AES70.Ocp1
{
    public interface IOcp1Parameter
	{
		int EncodedSize { get; }
		byte[] Encode();
	}
}
