using System;
using System.Collections.Generic;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of available comparison algorithms for
    /// matching strings ignoring or not ignoring letter case.
    /// </summary>
    public enum OcaStringComparisonType
    {
        /// <summary>
        /// Exact match using Ordinal comparison
        /// of different Unicode encodings.
        /// </summary>
        Exact = 0,

        /// <summary>
        /// Single item contains the item specified.
        /// </summary>
        Substring = 1,

        /// <summary>
        /// Any item found that contains at least one
        /// of the items specified.
        /// </summary>
        Contains = 2,

        /// <summary>
        /// Exact match using OrdinalIgnoreCase
        /// comparison of different Unicode encodings.
        /// </summary>
        ExactCaseInsensitive = 3,

        /// <summary>
        /// Single item contains the item specified
        /// and ignores letter case.
        /// </summary>
        SubstringCaseInsensitive = 4,

        /// <summary>
        /// Any item found that contains at least one
        /// of the items specified and ignores letter case.
        /// </summary>
        ContainsCaseInsensitive = 5
    }
}
