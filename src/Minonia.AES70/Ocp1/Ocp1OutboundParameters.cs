using System.Collections.Generic;

using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.Ocp1
{
    // class allows us to build a parameters buffer of differing data types

    public class Ocp1OutboundParameters
    {
        /// <summary>
        /// The count is stored as a byte, so a value above 255 wraps, e.g. 256 becomes 0.
        /// </summary>
        public byte ParameterCount { get; set; }
        /// <summary>
        /// The count is stored separately and is not kept in step with the number of entries in the
        /// list.
        /// </summary>
        public List<IOcp1Parameter> ParameterList { get; set; }

        public Ocp1OutboundParameters(int parameterCount)
        {
            this.ParameterCount = (byte)parameterCount;
            this.ParameterList = new List<IOcp1Parameter>();
        }

    }

}
