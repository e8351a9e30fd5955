using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Galladex.MXE5Api;
using Minonia.Utilities;
using MixerStandIn;
using Xunit;

namespace Minonia.Tests
{
    /// <summary>A stand-in mixer and an MXE5 controller registered for it, as a control program makes them.</summary>
    public sealed class Controller : IDisposable
    {
        /// <summary>
        /// Shared by every Controller in the process and incremented once per instance, so
        /// controllers made one after another get Ids 100, 101, 102 and so on.
        /// </summary>
        private static ushort nextId = 100;
        public readonly MixerDevice Device;
        public readonly MXE5FixedApi Api = new MXE5FixedApi();
        public readonly ushort Id = nextId++;

        /// <summary>
        /// Device.Port is read only after Start, and Initialize is handed that port together with
        /// the loopback address.
        /// </summary>
        public Controller()
        {
            // As in a control program, no synchronization context: xunit's would wait at the end
            // of the test for fire-and-forget sets whose answers a disconnect drops.
            SynchronizationContext.SetSynchronizationContext(null);
            Device = new MixerDevice(IPAddress.Loopback, 0);
            Device.Start();
            Api.Initialize(Id, "127.0.0.1", Device.Port);
        }

        /// <summary>
        /// Interprets the first four bytes stored for a role as a big-endian float, so a level set
        /// to -30 compares equal to -30f.
        /// </summary>
        public float Level(string role) => BinaryPrimitives.ReadSingleBigEndian(Device.Value(role));
        /// <summary>
        /// A stored value counts as on only when its first byte is 1; any other first byte reads as
        /// off.
        /// </summary>
        public bool On(string role) => Device.Value(role)[0] == 1;

        /// <summary>
        /// Undoes the constructor in reverse: the API disconnects before its registration is
        /// removed and before the device it talks to is disposed.
        /// </summary>
        public void Dispose()
        {
            Api.Disconnect();
            MXE5Controllers.RemoveController(Id);
            Device.Dispose();
        }
    }

    public class Mxe5Tests
    {
        /// <summary>
        /// Subscribes a handler that adds each event argument to a new inbox, and returns that
        /// inbox; calling this before Connect lets the values reported on connecting land in it
        /// too.
        /// </summary>
        private static Inbox<T> Watch<T>(Action<EventHandler<T>> subscribe) where T : EventArgs
        {
            var inbox = new Inbox<T>();
            subscribe((s, e) => inbox.Add(e));
            return inbox;
        }

        /// <summary>
        /// Analog input 2 is stored at index 1 of the gain input path. After connecting, the block
        /// reports 0 dB and a pilot detection value of 2. Setting 24 stores 24f in the device.
        /// Pilot detection reads 1 once the device's threshold indication turns on, and 0 after the
        /// pilot bypass is toggled.
        /// </summary>
        [Fact]
        public void AnalogInSetsLevelTogglesPhantomAndReportsPilotDetection()
        {
            using var c = new Controller();
            var block = new AnalogIn();
            block.Initialize(c.Id, 2);
            var text = Watch<SimplStringEventArgs>(h => block.LevelTextChanged += h);
            var phantom = Watch<SimplUShortEventArgs>(h => block.PhantomChanged += h);
            var pilot = Watch<SimplUShortEventArgs>(h => block.PilotDetectionChanged += h);
            c.Api.Connect();
            text.Next(e => e.Value == "0 dB");
            pilot.Next(e => e.Value == 2);

            block.SetLevel(24);
            text.Next(e => e.Value == "24 dB");
            Assert.Equal(24f, c.Level("fixed/gain_input/1"));

            block.TogglePhantom();
            phantom.Next(e => e.Value == 1);

            c.Device.SetReading("dsp/overlay/input_pilot_detection/channel/1/threshold_indication", true);
            pilot.Next(e => e.Value == 1);
            block.TogglePilotBypass();
            pilot.Next(e => e.Value == 0);
        }

        /// <summary>
        /// Dante input 1 is driven through pilot-detection channel 16 of the device; toggling
        /// bypass reports bypass 1 and takes pilot detection from 1 to 0.
        /// </summary>
        [Fact]
        public void DanteInReportsBypassAndPilotDetection()
        {
            using var c = new Controller();
            var block = new DanteIn();
            block.Initialize(c.Id, 1);
            var bypass = Watch<SimplUShortEventArgs>(h => block.PilotBypassChanged += h);
            var pilot = Watch<SimplUShortEventArgs>(h => block.PilotDetectionChanged += h);
            c.Api.Connect();
            pilot.Next(e => e.Value == 2);

            c.Device.SetReading("dsp/overlay/input_pilot_detection/channel/16/threshold_indication", true);
            pilot.Next(e => e.Value == 1);
            block.TogglePilotBypass();
            bypass.Next(e => e.Value == 1);
            pilot.Next(e => e.Value == 0);
        }

        /// <summary>
        /// Input 3 is stored at channel 2 of the input level overlay. The mute goes to 1 by SetMute
        /// and back to 0 by ToggleMute, and polarity toggles to 1 and is stored as on.
        /// </summary>
        [Fact]
        public void DspInputSetsLevelMuteAndPolarity()
        {
            using var c = new Controller();
            var block = new DspInput();
            block.Initialize(c.Id, 3);
            var text = Watch<SimplStringEventArgs>(h => block.LevelTextChanged += h);
            var mute = Watch<SimplUShortEventArgs>(h => block.MuteChanged += h);
            var polarity = Watch<SimplUShortEventArgs>(h => block.PolarityChanged += h);
            c.Api.Connect();
            mute.Next(e => e.Value == 0);

            block.SetLevel(-10);
            text.Next(e => e.Value == "-10 dB");
            block.SetMute(1);
            mute.Next(e => e.Value == 1);
            Thread.Sleep(300);
            block.ToggleMute();
            mute.Next(e => e.Value == 0);
            block.TogglePolarity();
            polarity.Next(e => e.Value == 1);
            Assert.True(c.On("dsp/overlay/input_level/channel/2/polarity"));
        }

        /// <summary>
        /// Output 24, the top of its 1 to 24 range, is written at channel 23; LevelChanged carries
        /// the signed level itself, -30, rather than text.
        /// </summary>
        [Fact]
        public void DspOutputSetsLevelAndMute()
        {
            using var c = new Controller();
            var block = new DspOutput();
            block.Initialize(c.Id, 24);
            var level = Watch<SimplShortEventArgs>(h => block.LevelChanged += h);
            var mute = Watch<SimplUShortEventArgs>(h => block.MuteChanged += h);
            c.Api.Connect();
            mute.Next(e => e.Value == 0);

            block.SetLevel(-30);
            level.Next(e => e.Value == -30);
            block.ToggleMute();
            mute.Next(e => e.Value == 1);
            Assert.Equal(-30f, c.Level("dsp/overlay/output_level/channel/23/level"));
        }

        /// <summary>
        /// Zone 5 is stored at zone index 4; its level is reported as text with a dB suffix, and
        /// its mute is stored as on after one toggle.
        /// </summary>
        [Fact]
        public void ZoneMixerMasterSetsLevelAndMute()
        {
            using var c = new Controller();
            var block = new ZoneMixerMaster();
            block.Initialize(c.Id, 5);
            var text = Watch<SimplStringEventArgs>(h => block.LevelTextChanged += h);
            var mute = Watch<SimplUShortEventArgs>(h => block.MuteChanged += h);
            c.Api.Connect();
            mute.Next(e => e.Value == 0);

            block.SetLevel(-6);
            text.Next(e => e.Value == "-6 dB");
            block.ToggleMute();
            mute.Next(e => e.Value == 1);
            Assert.True(c.On("dsp/overlay/zone_mixer/zone/4/mute"));
        }

        /// <summary>
        /// Two inputs of zone 1 share one interlock group name. Pan text is C at zero, otherwise
        /// the amount with R for positive or L for negative values, so 53 reads 53 R and -25 reads
        /// 25 L. Muting A while B is muted leaves A at 1 and brings B back to 0.
        /// </summary>
        [Fact]
        public void ZoneMixerInputPansAndItsInterlockGroupUnmutesTheOthers()
        {
            using var c = new Controller();
            var a = new ZoneMixerInput();
            var b = new ZoneMixerInput();
            a.Initialize(c.Id, 1, 1, "zone-1-inputs");
            b.Initialize(c.Id, 1, 2, "zone-1-inputs");
            var pan = Watch<SimplStringEventArgs>(h => a.PanTextChanged += h);
            var panValue = Watch<SimplShortEventArgs>(h => a.PanChanged += h);
            var muteA = Watch<SimplUShortEventArgs>(h => a.MuteChanged += h);
            var muteB = Watch<SimplUShortEventArgs>(h => b.MuteChanged += h);
            c.Api.Connect();
            pan.Next(e => e.Value == "C");
            muteA.Next(e => e.Value == 0);
            muteB.Next(e => e.Value == 0);

            a.SetPan(53);
            // PanChanged carries the raw pan value, which must equal the 53 that was set.
            Assert.Equal(53, panValue.Next(e => e.Value > 0).Value);
            pan.Next(e => e.Value == "53 R");
            a.SetPan(-25);
            pan.Next(e => e.Value == "25 L");

            b.ToggleMute();
            muteB.Next(e => e.Value == 1);
            a.ToggleMute();
            muteA.Next(e => e.Value == 1);
            muteB.Next(e => e.Value == 0);
        }

        /// <summary>
        /// Zone 2, bus 3 is stored at zone index 1, bus index 2, on the mono_or_left path; the
        /// level event carries -12 as a number.
        /// </summary>
        [Fact]
        public void ZoneMixerMonoBusSetsLevelAndMute()
        {
            using var c = new Controller();
            var block = new ZoneMixerMonoBus();
            block.Initialize(c.Id, 2, 3);
            var level = Watch<SimplShortEventArgs>(h => block.LevelChanged += h);
            var mute = Watch<SimplUShortEventArgs>(h => block.MuteChanged += h);
            c.Api.Connect();
            mute.Next(e => e.Value == 0);

            block.SetLevel(-12);
            level.Next(e => e.Value == -12);
            block.ToggleMute();
            mute.Next(e => e.Value == 1);
            Assert.Equal(-12f, c.Level("dsp/overlay/zone_mixer/zone/1/bus/2/mono_or_left/level"));
        }

        /// <summary>
        /// Left and right levels and mutes of zone 1, bus 1 go to separate paths at zone 0, bus 0.
        /// Muting the right side must leave the left mute off.
        /// </summary>
        [Fact]
        public void ZoneMixerStereoBusKeepsLeftAndRightApart()
        {
            using var c = new Controller();
            var block = new ZoneMixerStereoBus();
            block.Initialize(c.Id, 1, 1);
            var left = Watch<SimplShortEventArgs>(h => block.LevelLeftChanged += h);
            var right = Watch<SimplShortEventArgs>(h => block.LevelRightChanged += h);
            var muteLeft = Watch<SimplUShortEventArgs>(h => block.MuteLeftChanged += h);
            var muteRight = Watch<SimplUShortEventArgs>(h => block.MuteRightChanged += h);
            c.Api.Connect();
            muteLeft.Next(e => e.Value == 0);
            muteRight.Next(e => e.Value == 0);

            block.SetLevelLeft(-5);
            block.SetLevelRight(-15);
            left.Next(e => e.Value == -5);
            right.Next(e => e.Value == -15);
            block.ToggleMuteRight();
            muteRight.Next(e => e.Value == 1);

            Assert.Equal((-5f, -15f), (c.Level("dsp/overlay/zone_mixer/zone/0/bus/0/mono_or_left/level"), c.Level("dsp/overlay/zone_mixer/zone/0/bus/0/right/level")));
            Assert.False(c.On("dsp/overlay/zone_mixer/zone/0/bus/0/mono_or_left/mute"));
            // No left event may carry the -15 that was set on the right side.
            Assert.True(left.None(e => e.Value == -15, 200));
        }

        /// <summary>
        /// Virtual analog 7 is stored at index 6, and its text is the bare number with no unit: 0
        /// at first, then 1234.
        /// </summary>
        [Fact]
        public void VirtualAnalogSetsItsValue()
        {
            using var c = new Controller();
            var block = new VirtualAnalog();
            block.Initialize(c.Id, 7);
            var text = Watch<SimplStringEventArgs>(h => block.ValueTextChanged += h);
            c.Api.Connect();
            text.Next(e => e.Value == "0");

            block.SetValue(1234);
            text.Next(e => e.Value == "1234");
            Assert.Equal(1234f, c.Level("virtual/analog/6"));
        }

        /// <summary>
        /// Logic blocks 1 and 2 share a group, so turning A on turns B off. A has a 1000 ms
        /// debounce, so the second Toggle, made right after the first, is expected to leave A at 1,
        /// with no 0 reported and the device's logic 0 still on.
        /// </summary>
        [Fact]
        public void VirtualLogicSetsStateInterlocksAndDebounces()
        {
            using var c = new Controller();
            var a = new VirtualLogic();
            var b = new VirtualLogic();
            a.Initialize(c.Id, 1, "logic-group");
            b.Initialize(c.Id, 2, "logic-group");
            a.DebounceInterval = 1000;
            var stateA = Watch<SimplUShortEventArgs>(h => a.StateChanged += h);
            var stateB = Watch<SimplUShortEventArgs>(h => b.StateChanged += h);
            c.Api.Connect();
            stateA.Next(e => e.Value == 0);
            stateB.Next(e => e.Value == 0);

            b.SetState(1);
            stateB.Next(e => e.Value == 1);
            a.Toggle();
            stateA.Next(e => e.Value == 1);
            stateB.Next(e => e.Value == 0);

            a.Toggle();
            Assert.True(stateA.None(e => e.Value == 0, 500));
            Assert.True(c.On("virtual/logic/0"));
        }

        /// <summary>
        /// With a 20 ms delay and a 20 ms interval, the ramp started by Increase climbs from 0 and
        /// must stop at ValueTo, 5. Nothing above 5 is reported, and 5f is stored at zone 0.
        /// </summary>
        [Fact]
        public void ARampStartedWithIncreaseRepeatsAndStopsAtItsLimit()
        {
            using var c = new Controller();
            var block = new ZoneMixerMaster();
            block.Initialize(c.Id, 1);
            block.AutoRepeatDelay = 20;
            block.AutoRepeatInterval = 20;
            block.ValueTo = 5;
            var level = Watch<SimplShortEventArgs>(h => block.LevelChanged += h);
            c.Api.Connect();
            level.Next(e => e.Value == 0);

            block.Increase();
            level.Next(e => e.Value == 5);
            Assert.True(level.None(e => e.Value > 5, 300));
            Assert.Equal(5f, c.Level("dsp/overlay/zone_mixer/zone/0/level"));

            // A negative interval means zero: one repeat after the delay, then the ramp stops.
            block.AutoRepeatInterval = -1;
            block.Decrease();
            // The decrease ends at 3, two below the 5 the ramp started from, and nothing lower
            // follows.
            level.Next(e => e.Value == 3);
            Assert.True(level.None(e => e.Value < 3, 300));
        }

        /// <summary>
        /// Collects the text of each logged message. The list is locked for each add, so Log calls
        /// made on different threads don't interleave their writes to it.
        /// </summary>
        private class Sink : LoggerRoot
        {
            public readonly List<string> Messages = new List<string>();
            public override void Log(LogMessageArgs message) { lock (Messages) Messages.Add(message.Message); }
        }

        /// <summary>
        /// Each bad Initialize is expected to log an error naming the block kind and the allowed
        /// range: 1 to 12 for analog inputs, 1 to 24 for DSP inputs and outputs. Later calls on a
        /// block that failed to initialize log "Component not initialized!" instead.
        /// </summary>
        [Fact]
        public void InitializeWithAnUnknownControllerOrABlockOutOfRangeLeavesTheBlockUninitialized()
        {
            using var c = new Controller();
            var sink = new Sink();
            // LoggingRoot is static, so the sink is removed in finally to keep it from collecting
            // messages in other tests.
            LoggingRoot.RegisterLogger(sink);
            try
            {
                var unknown = new AnalogIn();
                unknown.Initialize(9999, 1);
                var analog = new AnalogIn();
                analog.Initialize(c.Id, 13);
                var dsp = new DspInput();
                dsp.Initialize(c.Id, 25);
                new DspOutput().Initialize(c.Id, 25);
                var logic = new VirtualLogic();
                // No range message is checked for logic block 101; only SetState below reporting
                // it uninitialized is asserted.
                logic.Initialize(c.Id, 101);
                dsp.SetLevel(5);
                logic.SetState(1);

                Assert.Contains("MXE5 Analog Input Control error: Controller with ID 9999 does not exist.", sink.Messages);
                Assert.Contains("MXE5 Analog Input Control error: Block ID 13 is invalid, must be between 1 and 12", sink.Messages);
                Assert.Contains("MXE5 Dsp Input Control error: Block ID 25 is invalid, must be between 1 and 24", sink.Messages);
                Assert.Contains("MXE5 Dsp Output Control error: Block ID 25 is invalid, must be between 1 and 24", sink.Messages);
                Assert.Contains("MXE5 Dsp Input Control error: Component not initialized!", sink.Messages);
                Assert.Contains("MXE5 Virtual Logic Control error: Component not initialized!", sink.Messages);
            }
            finally
            {
                LoggingRoot.RemoveLogger(sink);
            }
        }

        /// <summary>
        /// Info falls below the Warning threshold and is dropped, and at threshold None even
        /// Critical is dropped. Each kept line is the level name padded to nine characters, a colon
        /// and the message. With IncludeCallerInfo on, the source file, member and line follow on
        /// tab-indented lines joined by \r\n.
        /// </summary>
        [Fact]
        public void CrestronLoggerFormatsAndFiltersAsItsCommentsSay()
        {
            var console = new StringWriter();
            var original = Console.Out;
            // The threshold is static, so its value is kept here and restored in finally;
            // IncludeCallerInfo is set back to false there.
            var threshold = LoggerRoot.LogLevelThreshold;
            Console.SetOut(console);
            try
            {
                var logger = CrestronLogger.GetLogger();
                LoggerRoot.LogLevelThreshold = LogLevel.Warning;
                LoggerRoot.IncludeCallerInfo = false;
                logger.Log(new LogMessageArgs(LogLevel.Info, "dropped", "f.cs", "M", 1));
                logger.Log(new LogMessageArgs(LogLevel.Warning, "kept", "f.cs", "M", 1));
                LoggerRoot.IncludeCallerInfo = true;
                logger.Log(new LogMessageArgs(LogLevel.Error, "with caller", "f.cs", "Member", 42));
                LoggerRoot.LogLevelThreshold = LogLevel.None;
                logger.Log(new LogMessageArgs(LogLevel.Critical, "off", "f.cs", "M", 1));

                Assert.Equal("Warning  : kept" + Environment.NewLine
                    + "Error    : with caller\r\n\tSource file: f.cs\r\n\tMember name: Member\r\n\tLine number: 42" + Environment.NewLine,
                    console.ToString());
            }
            finally
            {
                Console.SetOut(original);
                LoggerRoot.LogLevelThreshold = threshold;
                LoggerRoot.IncludeCallerInfo = false;
            }
        }
    }
}
