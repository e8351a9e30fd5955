// Stand-in for the MXE5 mixer: starts the device on the address and port given. With --mdns it
// also advertises itself as an OCA device (_oca._tcp) by multicast DNS, on the adapter that holds
// the listen address only, and says goodbye when stopped (Ctrl+C or SIGTERM). With --silent it
// accepts connections but answers nothing.
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Makaretu.Dns;
using MixerStandIn;

if (args.Length < 2 || !IPAddress.TryParse(args[0], out var address) || !int.TryParse(args[1], out int port))
{
    Console.Error.WriteLine("usage: MixerStandIn <listen address> <port> [--mdns <instance name>] [--silent]");
    return 2;
}
int mdnsArg = Array.IndexOf(args, "--mdns");
string instance = mdnsArg > 0 && mdnsArg + 1 < args.Length ? args[mdnsArg + 1] : null;

using var device = new MixerDevice(address, port) { Silent = args.Contains("--silent") };
device.Start();

MulticastService mdns = null;
ServiceDiscovery discovery = null;
ServiceProfile profile = null;
if (instance != null)
{
    mdns = new MulticastService(nics => nics.Where(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(address)))) { UseIpv6 = false };
    discovery = new ServiceDiscovery(mdns);
    profile = new ServiceProfile(instance, "_oca._tcp", (ushort)device.Port, new[] { address });
    discovery.Advertise(profile);
    mdns.Start();
    discovery.Announce(profile);
}
Console.WriteLine($"MXE5 stand-in listening on {address}:{device.Port}" + (instance != null ? $", advertised as {instance}" : ""));

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
await stop.Task;

if (discovery != null)
{
    discovery.Unadvertise(profile);
    discovery.Dispose();
    mdns.Stop();
}
return 0;
