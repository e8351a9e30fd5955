/*
 * AES70 transfer function held as three parallel-named lists (frequency, amplitude, phase) that
 * are encoded one after another in that order. EncodedSize adds the three list sizes, and Decode
 * reads the lists in the same order, moving its offset by each list's size as it goes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public class OcaTransferFunction : OcaDatatypesBase
    {
        private OcaList<OcaFrequency> frequency;
        private OcaList<OcaFloat32> amplitude;
        private OcaList<OcaFloat32> phase;

        public override int EncodedSize
        {
            get
            {
                int size = 0;
                size += this.frequency.EncodedSize;
                size += this.amplitude.EncodedSize;
                size += this.phase.EncodedSize;
                return size;
            }
        }

        public OcaList<OcaFrequency> Frequency { get => frequency; set => frequency = value; }
        public OcaList<OcaFloat32> Amplitude { get => amplitude; set => amplitude = value; }
        public OcaList<OcaFloat32> Phase { get => phase; set => phase = value; }

        /// <summary>
        /// Starting with empty lists lets Encode and Decode work on a fresh instance without null
        /// checks.
        /// </summary>
        public OcaTransferFunction()
        {
            this.frequency = new OcaList<OcaFrequency>();
            this.amplitude = new OcaList<OcaFloat32>();
            this.phase = new OcaList<OcaFloat32>();
        }

        /// <summary>
        /// The lists are stored by reference, and nothing checks that their lengths agree; a null
        /// list makes EncodedSize, Encode and Decode throw.
        /// </summary>
        public OcaTransferFunction(OcaList<OcaFrequency> frequency, OcaList<OcaFloat32> amplitude,
            OcaList<OcaFloat32> phase)
        {
            this.frequency = frequency;
            this.amplitude = amplitude;
            this.phase = phase;
        }

        public override byte[] Encode()
        {
            List<byte> encoding = new List<byte>();
            encoding.AddRange(this.frequency.Encode());
            encoding.AddRange(this.amplitude.Encode());
            encoding.AddRange(this.phase.Encode());
            return encoding.ToArray();
        }

        /// <summary>
        /// Each list's EncodedSize is read after its Decode, so the next list starts where that one
        /// ended; e.g. a frequency list spanning 14 bytes from offset 10 puts the amplitude list at
        /// 24.
        /// </summary>
        public override void Decode(byte[] data, int startIndex)
        {
            int adv = startIndex;
            this.frequency.Decode(data, adv);
            adv += this.frequency.EncodedSize;
            this.amplitude.Decode(data, adv);
            adv += this.amplitude.EncodedSize;
            this.phase.Decode(data, adv);
        }
    }
}
