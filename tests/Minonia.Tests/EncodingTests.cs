/*
 * Checks that OCA datatypes and OCP.1 message parts encode to the expected bytes and decode back
 * to equal values. RoundTrip is the common check: it places the encoding after a number of zero
 * bytes, decodes it at that offset into a fresh instance, and compares the two encodings. The
 * second test decodes into instances that already hold other contents, and checks that the new
 * data replaces the old. It also checks some rules of single types: signed bytes, bitstrings,
 * class-ID equality, the proprietary flag and the keep-alive's two sizes.
 */
using System.Linq;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Xunit;

namespace Minonia.Tests
{
    public class EncodingTests
    {
        private static T RoundTrip<T>(OcaDatatypesBase value, int offset = 0) where T : OcaDatatypesBase, new()
        {
            // The leading zero bytes check that Decode starts at its given offset and does not
            // read from 0.
            var bytes = new byte[offset].Concat(value.Encode()).ToArray();
            Assert.Equal(value.EncodedSize + offset, bytes.Length);
            var decoded = new T();
            decoded.Decode(bytes, offset);
            // The check compares re-encoded bytes rather than fields, so one helper works for
            // every type.
            Assert.Equal(value.Encode(), decoded.Encode());
            return decoded;
        }

        [Fact]
        public void DatatypesAndOcp1PartsDecodeWhatTheyEncode()
        {
            var text = RoundTrip<OcaString>(new OcaString("fixed/gain_input/0"), 3);
            Assert.Equal("fixed/gain_input/0", text.Value);
            // A string is a 2-byte big-endian length followed by its bytes: "ok" gives 0, 2, 'o',
            // 'k'.
            Assert.Equal(new byte[] { 0, 2, (byte)'o', (byte)'k' }, new OcaString("ok").Encode());

            var classId = RoundTrip<OcaClassID>(new OcaClassID("1.1.1.5"));
            Assert.Equal(new ushort[] { 1, 1, 1, 5 }, classId.Fields.Select(f => f.Value));

            var result = new OcaObjectSearchResult(new OcaONo(10001), new OcaClassIdentification("1.1.1.2", 2),
                new OcaString("dsp/overlay/zone_mixer/zone/0/mute"), new OcaString("label"));
            var list = new OcaList<OcaObjectSearchResult>();
            list.Items.Add(result);
            // A default-built result is added too, to show that an empty search result survives
            // inside a list.
            list.Items.Add(new OcaObjectSearchResult());
            var decodedList = RoundTrip<OcaList<OcaObjectSearchResult>>(list);
            Assert.Equal(2, decodedList.Items.Count);
            Assert.Equal(10001u, decodedList.Items[0].ONo.Value);
            Assert.Equal("label", decodedList.Items[0].Label.Value);

            var header = new Ocp1Header { ProtocolVersion = 1, MessageSize = 27, MessageType = OcpMessageType.Command, MessageCount = 1 };
            var headerBytes = header.Encode();
            // The encoding has 10 bytes: sync 0x3B, version 0 1, size 0 0 0 27, type 1 for a
            // command, count 0 1.
            Assert.Equal(new byte[] { 0x3B, 0, 1, 0, 0, 0, 27, 1, 0, 1 }, headerBytes);
            var decodedHeader = new Ocp1Header();
            // Decoding starts at 1, just past the sync byte that Encode writes first.
            decodedHeader.Decode(headerBytes, 1);
            Assert.Equal((27, OcpMessageType.Command, 1), (decodedHeader.MessageSize, decodedHeader.MessageType, decodedHeader.MessageCount));

            var parameters = new Ocp1Parameters(new OcaUInt8(1), new OcaFloat32(-6f).Encode());
            // The 21 matches this command's encoded size: 4 bytes each for size, handle, ONo and
            // method ID, plus 1 for the parameter count and 4 for the float.
            var command = RoundTrip<Ocp1Command>(new Ocp1Command(new OcaUInt32(21), new OcaUInt32(7), new OcaONo(10001), new OcaMethodID(4, 2), parameters));
            Assert.Equal((7u, 10001u, (ushort)2), (command.Handle.Value, command.TargetONo.Value, command.MethodID.MethodIndex.Value));

            // The 14 likewise matches: 4 for size, 4 for handle, 1 for status and 5 for the
            // parameters.
            var response = RoundTrip<Ocp1Response>(new Ocp1Response(new OcaUInt32(14), new OcaUInt32(7), OcaStatus.BadONo, parameters));
            Assert.Equal(OcaStatus.BadONo, response.StatusCode);

            var eventData = new Ocp1EventData(new OcaEvent(new OcaONo(10001), new OcaEventID(1, 1)), new byte[] { 0, 4, 0, 1, 2, 1 });
            var notification = RoundTrip<Ocp1Notification>(new Ocp1Notification(new OcaUInt32(27), new OcaONo(10001), new OcaMethodID(1, 1),
                new Ocp1NtfParams(new OcaUInt8(2), new OcaBlob(new byte[] { 9 }), eventData)));
            // The event parameters go through as raw bytes, unchanged.
            Assert.Equal(new byte[] { 0, 4, 0, 1, 2, 1 }, notification.Parameters.EventData.EventParameters);
            Assert.Equal(10001u, notification.Parameters.EventData.Event.EmitterONo.Value);
        }

        [Fact]
        public void DatatypesDecodeOverEarlierContentsAndKeepTheirOwnRules()
        {
            var int8 = new OcaInt8();
            int8.Decode(new byte[] { 0xFE }, 0);
            // Signed bytes use two's complement: 0xFE decodes to -2, and -5 encodes as 0xFB.
            Assert.Equal(-2, int8.Value);
            Assert.Equal(new byte[] { 0xFB }, new OcaInt8(-5).Encode());

            var bits = new OcaBitstring();
            Assert.Equal(bits.Encode().Length, bits.EncodedSize);
            // 13 bits take two bytes. 0xAB 0xC0 is kept as given and re-encoded byte for byte.
            bits.Decode(new byte[] { 0, 13, 0xAB, 0xC0 }, 0);
            Assert.Equal(13, bits.NrBits.Value);
            Assert.Equal(new byte[] { 0, 13, 0xAB, 0xC0 }, bits.Encode());

            var text = new OcaString("old");
            text.Decode(new byte[] { 0, 0 }, 0);
            // The decoded empty string replaces "old". Its size of 2 is the length prefix alone.
            Assert.Equal(("", 2), (text.Value, text.EncodedSize));

            var values = new OcaValueList<OcaUInt16>();
            values.Items.Add(new OcaUInt16(7));
            // A decoded count of zero also clears the item that was added earlier.
            values.Decode(new byte[] { 0, 0 }, 0);
            Assert.Empty(values.Items);
            // An empty map encodes as nothing but a count of zero.
            Assert.Equal(new byte[] { 0, 0 }, new OcaMap<OcaUInt16, OcaONo>().Encode());

            // == compares values, not references. Comparing with null gives false and does not
            // throw.
            Assert.True(new OcaClassIdentification("1.1.1.5", 2) == new OcaClassIdentification("1.1.1.5", 2));
            Assert.False(null == new OcaClassID("1.1"));
            var classId = new OcaClassID(new ushort[] { 1, 0x8001 });
            // Here a 0x8001 field makes the ID proprietary. After Set with 1, 2 it is not, so the
            // flag follows the current fields.
            Assert.True(classId.IsProprietary);
            classId.Set(new ushort[] { 1, 2 });
            Assert.False(classId.IsProprietary);
            classId.Decode(new byte[] { 0, 0 }, 0);
            // A decoded field count of zero leaves Fields null, not an empty array.
            Assert.Null(classId.Fields);
            var identification = new OcaClassIdentification("1.1.1.1.10", 2);
            // Decoding a shorter ID over a longer one replaces both the fields and the version:
            // {1.2} and 3.
            identification.Decode(new OcaClassIdentification("1.2", 3).Encode(), 0);
            Assert.Equal(("{1.2}", 3), (identification.ClassID.ToString(), identification.ClassVersion.Value));

            // The size 11 counts from after the sync byte: 9 header bytes plus a 2-byte heartbeat
            // of 0 0. Type 4 is the keep-alive.
            Assert.Equal(new byte[] { 0x3B, 0, 1, 0, 0, 0, 11, 4, 0, 1, 0, 0 }, new Ocp1KeepAlive().Encode());
            var keepAlive = new Ocp1KeepAlive(1, false);
            // Encode runs first so that Decode acts on an instance already used. After it decodes
            // a 4-byte value, the encoding grows to 13, which is 9 + 4.
            keepAlive.Encode();
            keepAlive.Decode(new byte[] { 0, 0, 3, 0xE8 }, 0);
            Assert.Equal(new byte[] { 0x3B, 0, 1, 0, 0, 0, 13, 4, 0, 1, 0, 0, 3, 0xE8 }, keepAlive.Encode());
        }
    }
}
