/*
 * Abstract base that adds no members, extended by OcaDB, OcaFrequency, OcaTimeInterval and others.
 */
namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public abstract class OcaValueTypeBase : OcaDatatypesBase
    {

    }
}
