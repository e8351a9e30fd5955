namespace Minonia.AES70.Ocp1
{
    /// <summary>
    /// Values for a property's setter method index: ReadOnly (0) means the property has no setter.
    /// </summary>
    public static class Ocp1AccessRight
    {
        public const ushort ReadOnly = 0;
    }
}
