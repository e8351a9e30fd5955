/*
 * Builds and reads an OCP.1 keep-alive message, whose payload is the heartbeat time. The heartbeat
 * is held in milliseconds in either form. It is written as a 2-byte count of seconds or a 4-byte
 * count of milliseconds, and the header's message size follows that width. Encode caches the built
 * buffer and rebuilds it only after a constructor or a changing Decode marks it dirty.
 */
using System.Collections.Generic;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.Ocp1
{
    public class Ocp1KeepAlive : OcaDatatypesBase
    {
        private int heartbeat;          // Keep Alive time specified in miliseconds to be consistent with C# Timer
        private bool isMilliseconds;    // 1 = milliseconds, 0 = seconds this is for improved backwards compatability
        private bool isDirty;           // newly created or decoded from a buffer that has a different value
        
        private byte[] cachedBuffer;
        private Ocp1Header header;

        /// <summary>
        /// The payload is 2 bytes in the seconds form and 4 in the milliseconds form.
        /// </summary>
        public override int EncodedSize =>
            isMilliseconds == false ? 2 : 4;

        /// <summary>
        /// Always in milliseconds, whichever form is encoded.
        /// </summary>
        public int HeartbeatTime => heartbeat;
        public bool IsMilliseconds => isMilliseconds;

        public Ocp1KeepAlive()
        {
            this.isDirty = true;
            Init();
        }

        public Ocp1KeepAlive(int heartbeat, bool isMilliseconds)
        {
            // Seconds are scaled on the way in: 5 seconds are stored as 5000.
            if (!isMilliseconds) // convert to milliseconds for the timer
                heartbeat *= 1000;

            this.heartbeat = heartbeat;
            this.isMilliseconds = isMilliseconds;
            
            this.isDirty = true;
            Init();
        }

        private void Init()
        {
            header = new Ocp1Header();
            header.ProtocolVersion = 1;
            // The header adds 9 bytes to the payload, giving 11 for seconds and 13 for
            // milliseconds.
            header.MessageSize = 9 + EncodedSize;
            header.MessageType = OcpMessageType.KeepAlive;
            header.MessageCount = 0x0001; 
        }

        public override byte[] Encode()
        {
            // When nothing has changed since the last build, the same cached array is returned.
            if (isDirty)
            {
                List<byte> b = new List<byte>();
                b.AddRange(this.header.Encode());

                if (isMilliseconds == false)
                    b.AddRange(Codec.GetBytes((ushort)(heartbeat / 1000)));
                else
                    b.AddRange(Codec.GetBytes((uint)heartbeat));
                cachedBuffer = b.ToArray();
                isDirty = false;
            }

            return cachedBuffer;
        }

        public override void Decode(byte[] data, int startIndex)
        {
            // The form is chosen by the array's total length, not the bytes after startIndex;
            // other lengths change nothing but the header size.
            if (data.Length == 2)
            {
                var newtime = new OcaUInt16();
                newtime.Decode(data, startIndex);

                // A switch from the milliseconds form also marks the message dirty, even for an
                // equal time, because the payload width changes.
                if (heartbeat != (newtime.Value) * 1000 || isMilliseconds)
                {
                    this.heartbeat = (newtime.Value) * 1000;
                    this.isDirty = true;
                }

                this.isMilliseconds = false;
            }
            else if (data.Length == 4)
            {
                var newtime = new OcaUInt32();
                newtime.Decode(data, startIndex);
                if (heartbeat != newtime.Value || !isMilliseconds)
                {
                    this.heartbeat = (int) newtime.Value;
                    this.isDirty |= true;
                }

                this.isMilliseconds = true;
            }
            // The header's size follows the payload width.
            header.MessageSize = 9 + EncodedSize;

        }
    }
}
