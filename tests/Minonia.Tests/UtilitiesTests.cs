/*
 * Checks the byte codec, Bitstring and logging helpers. The codec test round-trips each primitive
 * type through GetBytes and its matching reader, pinning big-endian output and a flag that swaps
 * byte order. The logging test registers a collecting sink in the static LoggingRoot registry,
 * logs at several levels from a subclass, and checks which messages arrive and what caller details
 * they carry.
 */
using System;
using System.Collections.Generic;
using Minonia.Utilities;
using Xunit;

namespace Minonia.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// Records every message handed to it, so the test can inspect order, level and caller
        /// details.
        /// </summary>
        private class Sink : LoggerRoot
        {
            public readonly List<LogMessageArgs> Messages = new List<LogMessageArgs>();
            public override void Log(LogMessageArgs message) => Messages.Add(message);
        }

        private class Logging : LoggingRoot { }

        [Fact]
        public void CodecRoundTripsEveryTypeInBigEndianOrder()
        {
            // The most significant byte comes first: 0x1234 becomes 0x12, 0x34, and 1.0f becomes
            // the IEEE 754 pattern 0x3F800000.
            Assert.Equal(new byte[] { 0x12, 0x34 }, Codec.GetBytes((ushort)0x1234));
            Assert.Equal(new byte[] { 0x3F, 0x80, 0, 0 }, Codec.GetBytes(1.0f));

            Assert.True(Codec.ToBoolean(Codec.GetBytes(true), 0));
            Assert.Equal((byte)200, Codec.ToByte(Codec.GetBytes((byte)200), 0));
            Assert.Equal((short)-2, Codec.ToInt16(Codec.GetBytes((short)-2), 0, false));
            Assert.Equal((ushort)65000, Codec.ToUInt16(Codec.GetBytes((ushort)65000), 0, false));
            Assert.Equal(-123456, Codec.ToInt32(Codec.GetBytes(-123456), 0, false));
            Assert.Equal(0xDEADBEEFu, Codec.ToUInt32(Codec.GetBytes(0xDEADBEEFu), 0));
            Assert.Equal(-5_000_000_000L, Codec.ToInt64(Codec.GetBytes(-5_000_000_000L), 0, false));
            Assert.Equal(ulong.MaxValue - 1, Codec.ToUInt64(Codec.GetBytes(ulong.MaxValue - 1), 0));
            Assert.Equal(-12.5f, Codec.ToFloat32(Codec.GetBytes(-12.5f), 0, false));
            Assert.Equal(Math.PI, Codec.ToFloat64(Codec.GetBytes(Math.PI), 0, false));
            // Reads 4 bytes starting at offset 1, so the leading x is skipped.
            Assert.Equal("MXE5", Codec.ToString(Codec.GetBytes("xMXE5"), 1, 4));
            Assert.Equal(new byte[] { 2, 3 }, Codec.ToByteArray(new byte[] { 1, 2, 3, 4 }, 1, 2));
            // The true flag reverses the byte order, so the same two bytes read as 0x3412 instead
            // of 0x1234.
            Assert.Equal((ushort)0x3412, Codec.ToUInt16(new byte[] { 0x12, 0x34 }, 0, true));

            var littleEndian = new byte[] { 0x01, 0x80 };
            // Only checks that construction leaves the caller's array untouched.
            new Bitstring(littleEndian, false, true);
            Assert.Equal(new byte[] { 0x01, 0x80 }, littleEndian);
        }

        [Fact]
        public void AMessageReachesARegisteredSinkOnlyAtOrAboveBothThresholds()
        {
            var sink = new Sink();
            var source = new Logging { LogLevelThreshold = LogLevel.Info };
            LoggingRoot.RegisterLogger(sink);
            try
            {
                source.LogVerbose("below");
                source.LogInformation("at");
                source.LogException("above");
                source.LogLevelThreshold = LogLevel.None;
                source.LogCritical("off");

                Assert.Equal(new[] { "at", "above" }, sink.Messages.ConvertAll(m => m.Message));
                Assert.Equal(LogLevel.Error, sink.Messages[1].LogLevel);
                Assert.Equal(nameof(AMessageReachesARegisteredSinkOnlyAtOrAboveBothThresholds), sink.Messages[0].CallerMemberName);
                Assert.EndsWith("UtilitiesTests.cs", sink.Messages[0].CallerFilePath);
                Assert.Equal("Info", LogLevel.Info.GetDescription());
            }
            finally
            {
                // The registry is static and shared, so the sink is removed in finally even when
                // an assertion fails.
                LoggingRoot.RemoveLogger(sink);
            }
        }
    }
}
