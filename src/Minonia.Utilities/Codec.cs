/*
 * Each GetBytes overload for a multibyte number takes BitConverter's host-order bytes and reverses
 * them on a little-endian host, so the output is big-endian. Single bytes and booleans need no
 * ordering, and strings are UTF-8, with null treated as empty. The To… readers copy the needed
 * slice with ToByteArray and put it into host order in Read. Only then do they hand it to
 * BitConverter at offset 0, so the caller's array is never reversed.
 */
using System;
using System.Text;

namespace Minonia.Utilities
{
    /// <summary>
    /// Converts values to and from bytes in network (big-endian) order, as AES70 sends them.
    /// The To… readers take littleEndian = true for data in the other order.
    /// </summary>
    public static class Codec
    {
        public static bool IsLittleEndian => BitConverter.IsLittleEndian;

        /// <summary>
        /// True is written as 1, but ToBoolean reads any non-zero byte as true, so a byte of 2 also
        /// decodes as true.
        /// </summary>
        public static byte[] GetBytes(bool value) => new[] { value ? (byte)1 : (byte)0 };
        public static byte[] GetBytes(byte value) => new[] { value };
        public static byte[] GetBytes(short value) => Ordered(BitConverter.GetBytes(value));
        public static byte[] GetBytes(ushort value) => Ordered(BitConverter.GetBytes(value));
        public static byte[] GetBytes(int value) => Ordered(BitConverter.GetBytes(value));
        public static byte[] GetBytes(uint value) => Ordered(BitConverter.GetBytes(value));
        public static byte[] GetBytes(long value) => Ordered(BitConverter.GetBytes(value));
        public static byte[] GetBytes(ulong value) => Ordered(BitConverter.GetBytes(value));
        public static byte[] GetBytes(float value) => Ordered(BitConverter.GetBytes(value));
        public static byte[] GetBytes(double value) => Ordered(BitConverter.GetBytes(value));
        /// <summary>
        /// No length prefix is written, so the caller must frame the string. ToString needs the
        /// byte length rather than the character count; for example, "é" gives 2 bytes.
        /// </summary>
        public static byte[] GetBytes(string value) => Encoding.UTF8.GetBytes(value ?? "");

        public static byte ToByte(byte[] data, int startIndex) => data[startIndex];
        public static bool ToBoolean(byte[] data, int startIndex) => data[startIndex] != 0;
        public static short ToInt16(byte[] data, int startIndex, bool littleEndian = false)
            => BitConverter.ToInt16(Read(data, startIndex, 2, littleEndian), 0);
        public static ushort ToUInt16(byte[] data, int startIndex, bool littleEndian = false)
            => BitConverter.ToUInt16(Read(data, startIndex, 2, littleEndian), 0);
        public static int ToInt32(byte[] data, int startIndex, bool littleEndian = false)
            => BitConverter.ToInt32(Read(data, startIndex, 4, littleEndian), 0);
        public static uint ToUInt32(byte[] data, int startIndex, bool littleEndian = false)
            => BitConverter.ToUInt32(Read(data, startIndex, 4, littleEndian), 0);
        public static long ToInt64(byte[] data, int startIndex, bool littleEndian = false)
            => BitConverter.ToInt64(Read(data, startIndex, 8, littleEndian), 0);
        public static ulong ToUInt64(byte[] data, int startIndex, bool littleEndian = false)
            => BitConverter.ToUInt64(Read(data, startIndex, 8, littleEndian), 0);
        public static float ToFloat32(byte[] data, int startIndex, bool littleEndian = false)
            => BitConverter.ToSingle(Read(data, startIndex, 4, littleEndian), 0);
        public static double ToFloat64(byte[] data, int startIndex, bool littleEndian = false)
            => BitConverter.ToDouble(Read(data, startIndex, 8, littleEndian), 0);

        public static byte[] ToByteArray(byte[] data, int startIndex, int length)
        {
            byte[] result = new byte[length];
            // Throws if startIndex plus length runs past the end of data; each To… reader above
            // ToBoolean reports a short buffer this way.
            Array.Copy(data, startIndex, result, 0, length);
            return result;
        }

        public static string ToString(byte[] data, int startIndex, int length)
            => Encoding.UTF8.GetString(data, startIndex, length);

        /// <summary>
        /// Turns host-order bytes into big-endian order.
        /// </summary>
        private static byte[] Ordered(byte[] bytes)
        {
            // Reverses in place the fresh array that BitConverter.GetBytes just returned. Example:
            // ushort 0x1234 on a little-endian host comes back as {0x34, 0x12} and leaves as
            // {0x12, 0x34}.
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// Copies length bytes and puts them into host order for BitConverter.
        /// </summary>
        private static byte[] Read(byte[] data, int startIndex, int length, bool littleEndian)
        {
            byte[] bytes = ToByteArray(data, startIndex, length);
            // Reverses only when the data's order differs from the host's. Example:
            // ToUInt16({0x01, 0x02}, 0) on a little-endian host reverses the copy to {0x02, 0x01},
            // which BitConverter reads as 0x0102 = 258. With littleEndian true the copy stays as
            // it is and reads as 0x0201 = 513.
            if (BitConverter.IsLittleEndian != littleEndian) Array.Reverse(bytes);
            return bytes;
        }
    }
}
