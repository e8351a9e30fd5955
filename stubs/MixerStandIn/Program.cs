// Stand-in for the MXE5 mixer: starts the device on the address and port given.
using System.Net;
using MixerStandIn;

if (args.Length < 2 || !IPAddress.TryParse(args[0], out var address) || !int.TryParse(args[1], out int port))
{
    Console.Error.WriteLine("usage: MixerStandIn <listen address> <port>");
    return 2;
}
using var device = new MixerDevice(address, port);
device.Start();
Console.WriteLine($"MXE5 stand-in listening on {address}:{device.Port} (Ctrl+C stops it)");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
return 0;
