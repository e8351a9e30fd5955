namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of possible port modes
    /// </summary>
    public enum OcaPortMode
    {
        /// <summary>
        /// input port
        /// </summary>
        Input = 1,

        /// <summary>
        /// Output port
        /// </summary>
        Output = 2,
    }
}
