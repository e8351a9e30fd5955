using System;

namespace Minonia.AES70.Ocp1
{
    /// <summary>
    /// Event data for a response, split into the target object, method, status and returned
    /// parameters.
    /// </summary>
    public class Ocp1RspEventArgs : EventArgs
    {
        //
        // Properties
        //
        /// <summary>
        /// ONo of object that we sent the method subscription to.
        /// </summary>
        public Minonia.AES70.OcaCore.ControlDatatypes.OcaONo ONo { get; set; }
        /// <summary>
        /// Method ID that we sent to the target.
        /// </summary>
        public Minonia.AES70.OcaCore.ControlDatatypes.OcaMethodID MethodId { get; set; }
        /// <summary>
        /// Status returned from the target.
        /// </summary>
        public OcaStatus StatusCode { get; set; }
        /// <summary>
        /// Parameters that were returned to us from the target.
        /// </summary>
        public Ocp1Parameters Parameters { get; set; }
        //
        // Constructors
        //

        public Ocp1RspEventArgs(Minonia.AES70.OcaCore.ControlDatatypes.OcaONo oNo, Minonia.AES70.OcaCore.ControlDatatypes.OcaMethodID methodID, OcaStatus statusCode, Ocp1Parameters parameters) : base()
        {
            // The values are stored as given, so the event shares the caller's objects rather than
            // copies of them.
            this.ONo = oNo;
            this.MethodId = methodID;
            this.StatusCode = statusCode;
            this.Parameters = parameters;
        }
    }
}
