namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of possible dynamic processing functions
    /// </summary>
    public enum OcaDynamicsFunction
    {
        /// <summary>
        /// no function
        /// </summary>
        None = 0,

        /// <summary>
        /// compress
        /// </summary>
        Compress = 1,

        /// <summary>
        /// limit
        /// </summary>
        Limit = 2,

        /// <summary>
        /// expand
        /// </summary>
        Expand = 3,

        /// <summary>
        /// gate
        /// </summary>
        Gate = 4,
    }
}
