/*
 * Abstract base that adds no members; subclasses still implement EncodedSize, Encode and Decode.
 */
namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public abstract class OcaStringTypeBase : OcaDatatypesBase
    {

    }
}
