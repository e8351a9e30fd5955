/*
 * AES70 pilot-tone detector specification made of a threshold, a frequency and a poll interval,
 * encoded back to back in that order. EncodedSize is the sum of the three parts, and Decode walks
 * the buffer by advancing an offset by each part's size after decoding it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaPilotToneDetectorSpec : OcaDatatypesBase
    {
        private OcaDBr threshold;
        private OcaFrequency frequency;
        private OcaPeriod pollInterval;

        public override int EncodedSize
        {
            get
            {
                int size = 0;
                size += this.threshold.EncodedSize;
                size += this.frequency.EncodedSize;
                size += this.pollInterval.EncodedSize;
                return size;
            }
        }

        // Properties

        public OcaDBr Threshold { get => threshold; set => threshold = value; }
        public OcaFrequency Frequency { get => frequency; set => frequency = value; }
        public OcaPeriod PollInterval { get => pollInterval; set => pollInterval = value; }

        /// <summary>
        /// The default constructor creates all three parts, so Encode and EncodedSize can be used
        /// immediately.
        /// </summary>
        public OcaPilotToneDetectorSpec()
        {
            this.threshold = new OcaDBr();
            this.frequency = new OcaFrequency();
            this.pollInterval = new OcaPeriod();
        }

        /// <summary>
        /// The given objects are stored as references; a null argument makes EncodedSize, Encode
        /// and Decode throw NullReferenceException.
        /// </summary>
        public OcaPilotToneDetectorSpec(OcaDBr threshold, OcaFrequency frequency, OcaPeriod pollInterval)
        {
            this.threshold = threshold;
            this.frequency = frequency;
            this.pollInterval = pollInterval;
        }

        public override byte[] Encode()
        {
            List<byte> encoding = new List<byte>();
            encoding.AddRange(this.threshold.Encode());
            encoding.AddRange(this.frequency.Encode());
            encoding.AddRange(this.pollInterval.Encode());
            return encoding.ToArray();
        }

        /// <summary>
        /// Each part's EncodedSize is read after its own Decode, so a part's length comes from the
        /// data just read; e.g. with threshold and frequency taking 4 bytes each from offset 10,
        /// the poll interval is decoded at 18.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            int adv = startIndex;
            this.threshold.Decode(data, adv);
            adv += this.threshold.EncodedSize;
            this.frequency.Decode(data, adv);
            adv += this.frequency.EncodedSize;
            this.pollInterval.Decode(data, adv);
        }
    }
}
