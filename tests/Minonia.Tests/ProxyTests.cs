/*
 * Tests AES70 proxy objects against a fake gateway that records each command and returns a status
 * and parameter bytes the test chooses. It also tests the factory that builds proxies from a class
 * identification. The proxy tests set Answer before each call that reads a result, so the proxy
 * decodes those bytes as its response, and they set Status to see it passed back. The factory test
 * copies this test assembly into an add-on folder so the factory can find AddOnGain there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore;
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Xunit;

namespace Minonia.Tests
{
    /// <summary>A gateway that records each command and answers it with a set status and parameter bytes.</summary>
    public class RecordingGateway : IOcpGateway
    {
        /// <summary>
        /// Each entry holds the target object number, the method as "level.index" (for example
        /// "3.12"), and the parameters' encodings joined end to end.
        /// </summary>
        public readonly List<(uint ONo, string Method, byte[] Parameters)> Sent = new List<(uint, string, byte[])>();
        public OcaStatus Status = OcaStatus.OK;
        public byte[] Answer = new byte[0];

        public Task<Ocp1Response> SendCommandAsync(OcaONo targetONo, OcaMethodID methodID, Ocp1OutboundParameters parameters)
        {
            Sent.Add((targetONo.Value, methodID.DefLevel.Value + "." + methodID.MethodIndex.Value,
                parameters.ParameterList.SelectMany(p => p.Encode()).ToArray()));
            // The response carries one parameter holding the raw Answer bytes, so a proxy decoding
            // a reply reads whatever the test last put in Answer; Status is returned unchanged.
            return Task.FromResult(new Ocp1Response(new OcaUInt32(), new OcaUInt32(), Status, new Ocp1Parameters(new OcaUInt8(1), Answer)));
        }

        /// <summary>
        /// Commands without a response and observer registrations are accepted and ignored, so
        /// nothing sent this way shows up in Sent.
        /// </summary>
        public void SendCommandNRAsync(OcaONo targetONo, OcaMethodID methodID, Ocp1OutboundParameters parameters) { }
        public void RegisterObserver(IOcpObserver observer) { }
        public void RemoveObserver(IOcpObserver observer) { }
        public void RegisterNotificationObserver(IOcpNotificationObserver observer) { }
        public void RemoveNotificationObserver(IOcpNotificationObserver observer) { }
    }

    /// <summary>A proxy type from outside this library, as an add-on assembly brings one.</summary>
    public class AddOnGain : OcaGain
    {
        /// <summary>
        /// Hides the base class identification with its own, class id 1.1.1.5.77 at version 2,
        /// which the factory test asks for.
        /// </summary>
        public static new readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.5.77", 2);
        public AddOnGain(IOcpGateway gateway, uint oNo) : base(gateway, oNo) { }
    }

    public class ProxyTests
    {
        /// <summary>
        /// The method IDs in Sent follow the order of the calls: Control is 2.10, ApplyParamSet
        /// 3.12, StoreCurrentParamSetData 3.14, SetCurrentRate 3.4, and GetCurrentRate 3.3. The
        /// only parameter of the first command is the single byte 2 for Start.
        /// </summary>
        [Fact]
        public async Task ProxiesSendTheirMethodsWithTheirParametersAndKeepTheirState()
        {
            var gateway = new RecordingGateway();
            await new OcaControlNetwork(gateway, 20).Control(OcaApplicationNetworkCommand.Start);
            var block = new OcaBlock(gateway, 100);
            // ApplyParamSet reads an identifier back, so the answer is set to an encoded default
            // OcaLibVolIdentifier first.
            gateway.Answer = new OcaLibVolIdentifier().Encode();
            await block.ApplyParamSet();
            await block.StoreCurrentParamSetData(new OcaLibVolIdentifier());
            var clock = new OcaMediaClock3(gateway, 30);
            var rate = new OcaMediaClockRate { NominalRate = 48000 };
            Assert.Equal(OcaStatus.OK, await clock.SetCurrentRate(rate, new OcaONo(31)));
            // A successful set updates the proxy's own copy of the rate without a separate get.
            Assert.Equal(48000, clock.CurrentRate_NominalRate);
            Assert.Equal(new[] { "2.10", "3.12", "3.14", "3.4" }, gateway.Sent.Select(s => s.Method));
            Assert.Equal(new byte[] { 2 }, gateway.Sent[0].Parameters);
            // GetCurrentRate decodes the rate followed by the time source object number, 31 here.
            gateway.Answer = rate.Encode().Concat(new OcaONo(31).Encode()).ToArray();
            Assert.Equal(31u, (await clock.GetCurrentRate()).timeSourceONo.Value);
            Assert.Equal("3.3", gateway.Sent.Last().Method);

            var gain = new OcaGain(gateway, 40);
            var sensor = new OcaInt32Sensor(gateway, 41);
            Assert.False(gain.IsInitialized || sensor.IsInitialized);
            gateway.Answer = new OcaFloat32(-6).Encode().Concat(new OcaFloat32(-80).Encode()).Concat(new OcaFloat32(12).Encode()).ToArray();
            await gain.GetGain();
            Assert.True(gain.IsInitialized);
            // 0xFE read as a signed 8-bit value is 254 - 256 = -2; the actuator and the sensor
            // both decode -2 from these bytes.
            gateway.Answer = new byte[] { 0xFE, 0x80, 0x7F };
            Assert.Equal(-2, (await new OcaInt8Actuator(gateway, 42).GetSetting()).Setting);
            var int8Sensor = new OcaInt8Sensor(gateway, 43);
            await int8Sensor.GetReading();
            Assert.Equal(-2, int8Sensor.Reading);
            var maxLen = new List<ushort>();
            var stringSensor = new OcaStringSensor(gateway, 44);
            // The handler records MaxLen when the event fires; a single 64 shows the event fired
            // once, after the property was updated.
            stringSensor.MaxLenChanged += (s, e) => maxLen.Add(stringSensor.MaxLen);
            gateway.Answer = new OcaUInt16(64).Encode();
            await stringSensor.GetMaxLen();
            Assert.Equal(new ushort[] { 64 }, maxLen);

            var subscriptions = new OcaSubscriptionManager(gateway);
            var method = new OcaMethod(new OcaONo(40), new OcaMethodID(1, 1));
            // A failing status is handed back to the caller unchanged, and the same call reports
            // OK once Status is OK again.
            gateway.Status = OcaStatus.ProcessingFailed;
            Assert.Equal(OcaStatus.ProcessingFailed, await subscriptions.AddPropertyChangeSubscription(new OcaONo(40), new OcaPropertyID(4, 1),
                method, new OcaBlob(), OcaNotificationDeliveryMode.Reliable, new OcaNetworkAddress()));
            gateway.Status = OcaStatus.OK;
            Assert.Equal(OcaStatus.OK, await subscriptions.AddPropertyChangeSubscription(new OcaONo(40), new OcaPropertyID(4, 1),
                method, new OcaBlob(), OcaNotificationDeliveryMode.Reliable, new OcaNetworkAddress()));
        }

        [Fact]
        public void FactoryBuildsProxiesByClassAndLoadsAddOnClassesWhenAskedFirst()
        {
            // An add-on folder holding this assembly, whose other types have no class identification.
            var folder = Path.Combine(Environment.CurrentDirectory, "ControlClasses");
            Directory.CreateDirectory(folder);
            File.Copy(typeof(AddOnGain).Assembly.Location, Path.Combine(folder, "AddOn.dll"), true);
            try
            {
                // External loading is enabled before the first CreateControlClass call.
                ControlClassFactory.LoadExternalClasses = true;
                var gateway = new RecordingGateway();
                Assert.IsType<OcaMute>(ControlClassFactory.CreateControlClass(new OcaClassIdentification("1.1.1.2", 2), gateway, new OcaONo(5)));
                Assert.IsType<OcaUInt16Actuator>(ControlClassFactory.CreateControlClass(new OcaClassIdentification("1.1.1.1.7", 2), gateway, new OcaONo(7)));
                var addOn = ControlClassFactory.CreateControlClass(AddOnGain.ClassIdentification, gateway, new OcaONo(6));
                // Comparing full names holds whether the type comes from this test assembly or
                // from the copy in the folder.
                Assert.Equal((typeof(AddOnGain).FullName, 6u), (addOn?.GetType().FullName, addOn?.ObjectNumber.Value));
            }
            finally
            {
                // The folder and the copied assembly in it are removed even when an assertion
                // fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
