/*
 * Carries the outcome of one data transfer to event subscribers: a result code, the buffer
 * involved and how many bytes moved.
 */
using System;
using System.Net.Sockets;

namespace Minonia.Transport
{
    [Serializable]
    public class DataTransferEventArgs : EventArgs
    {
        #region Member Variables
        private TransportResult result;
        private byte[] buffer;
        private int bytesTransferred;
        #endregion

        #region Public Properties
        public TransportResult Result
        {
            get { return result; }
        }

        public byte[] Buffer
        {
            get { return buffer; }
        }

        public int BytesTransferred
        {
            get { return bytesTransferred; }
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Stores the buffer reference as given, so later changes to that array show through
        /// Buffer, while the three values themselves cannot be replaced after construction.
        /// </summary>
        public DataTransferEventArgs(TransportResult result, byte[] buffer, int bytesTransferred)
        {
            this.result = result;
            this.buffer = buffer;
            this.bytesTransferred = bytesTransferred;
        }
        #endregion
    }
}
