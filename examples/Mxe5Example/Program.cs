// Does what a Crestron control program does with the MXE5 module: creates the controller and a
// few blocks, prints their events, connects, sets a level, toggles a mute, pans and disconnects.
using System;
using System.Threading;
using Galladex.MXE5Api;

if (args.Length < 2 || !int.TryParse(args[1], out int port))
{
    Console.Error.WriteLine("usage: Mxe5Example <mixer address> <port>");
    return 2;
}

const ushort controllerId = 1;
var controller = new MXE5FixedApi();
controller.Initialize(controllerId, args[0], port);

var analogIn = new AnalogIn();
analogIn.Initialize(controllerId, 1);
analogIn.LevelTextChanged += (s, e) => Console.WriteLine($"analog in 1 level: {e.Value}");

var dspInput = new DspInput();
dspInput.Initialize(controllerId, 1);
dspInput.MuteChanged += (s, e) => Console.WriteLine($"dsp input 1 mute: {e.Value}");

var zoneInput = new ZoneMixerInput();
zoneInput.Initialize(controllerId, 1, 1);
zoneInput.PanTextChanged += (s, e) => Console.WriteLine($"zone 1 input 1 pan: {e.Value}");

controller.Connect();
Thread.Sleep(1500);

analogIn.SetLevel(24);
dspInput.ToggleMute();
zoneInput.SetPan(-25);
Thread.Sleep(1000);

controller.Disconnect();
Console.WriteLine("disconnected");
return 0;
