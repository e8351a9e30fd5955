/*
 * Keeps four collections under recordLock: the services asked for, the instances seen in PTR
 * answers, SRV records by instance name and IPv4 addresses by host name. Query opens the UDP
 * transport once and sends PTR questions. DataReceivedCallback, as transport observer, fills the
 * caches, asks for whatever an unreported instance still lacks and raises events after leaving the
 * lock. A one-second timer ages instances out and re-asks. Stop and Dispose clear everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using Makaretu.Dns;
using Minonia.Transport;
using Minonia.Transport.UDP;
using Minonia.Utilities;

namespace Minonia.Discovery.MDNS
{
    /// <summary>
    /// Browses for DNS-SD services by multicast DNS on one adapter: asks for the services' PTR
    /// records, resolves each instance through its SRV and A records, and reports it once through
    /// QueryResponse. DomainRemoved reports an instance that said goodbye (TTL 0) or whose record
    /// expired; before that, the service is asked for again (at 80% of the record's TTL).
    /// </summary>
    public class Browser : LoggingRoot, IUdpTransportObserver, IDisposable
    {
        private const int MdnsPort = 5353;
        /// <summary>
        /// The IPv4 mDNS group and port; questions are sent there, and joining this group lets the
        /// transport hear multicast answers.
        /// </summary>
        private static readonly IPEndPoint MdnsEndPoint = new IPEndPoint(IPAddress.Parse("224.0.0.251"), MdnsPort);

        /// <summary>
        /// One instance known from a PTR answer. Received and Ttl come from its latest PTR and
        /// drive expiry. Reported is set once QueryResponse was raised for it, and Requeried once
        /// the 80% re-ask went out for the current TTL.
        /// </summary>
        private class Instance
        {
            public string Service;
            public DateTime Received;
            public TimeSpan Ttl;
            public bool Reported;
            public bool Requeried;
        }

        private readonly UdpTransportProvider transport;
        private readonly Timer maintenanceTimer = new Timer(1000);
        /// <summary>
        /// Guards services and the three dictionaries, since the timer's Elapsed runs on the thread
        /// pool and may run alongside the receive callback.
        /// </summary>
        private readonly object recordLock = new object();
        private readonly List<string> services = new List<string>();
        /// <summary>Full instance name ("name._oca._tcp.local") → what its PTR record said.</summary>
        private readonly Dictionary<string, Instance> instances = new Dictionary<string, Instance>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A newer record with the same name replaces the older one; entries here and in
        /// hostAddresses are only dropped by Stop.
        /// </summary>
        private readonly Dictionary<string, SRVRecord> serviceRecords = new Dictionary<string, SRVRecord>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IPAddress> hostAddresses = new Dictionary<string, IPAddress>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler<BrowserResponseEventArgs> QueryResponse;
        public event EventHandler<BrowserResponseEventArgs> DomainRemoved;

        public bool Locate { get; set; }

        public Browser(NetworkInterface adapter)
        {
            transport = new UdpTransportProvider(adapter, MdnsPort) { LocalPort = MdnsPort };
            maintenanceTimer.Elapsed += HandleMaintenanceTimerElapsed;
        }

        public void Query(string service) => Query(new List<string> { service });

        /// <summary>
        /// Joins the mDNS group on the adapter, if not yet joined, and asks for the services.
        /// </summary>
        public void Query(List<string> services)
        {
            lock (recordLock)
            {
                foreach (string service in services)
                    if (!this.services.Contains(service, StringComparer.OrdinalIgnoreCase)) this.services.Add(service);
            }
            // Connects and joins the group only on the first Query, or the first after Stop; later
            // calls just add services and ask.
            if (!transport.IsConnected)
            {
                transport.Connect(this);
                transport.JoinMulticastGroup(MdnsEndPoint.Address);
            }
            maintenanceTimer.Start();
            // This is the parameter, not the field, so only the services passed in this call are
            // asked for, even ones already known.
            Send(services.Select(s => new Question { Name = s, Type = DnsType.PTR }));
        }

        /// <summary>
        /// Leaves the group and forgets every service and record; Query starts afresh.
        /// </summary>
        public void Stop()
        {
            // Clearing the collections afterwards means a later Query reports every instance anew,
            // because none stays Reported.
            maintenanceTimer.Stop();
            transport.DropMulticastGroup(MdnsEndPoint.Address);
            transport.Disconnect();
            lock (recordLock)
            {
                services.Clear();
                instances.Clear();
                serviceRecords.Clear();
                hostAddresses.Clear();
            }
        }

        /// <summary>
        /// Forgets an instance ("name._oca._tcp.local"), so a later answer reports it again. The
        /// name is compared in the form the records are keyed in (a space written as \032).
        /// </summary>
        public bool TryRemoveRecord(string instanceName)
        {
            // Returns false for an unknown instance; removing raises no DomainRemoved, and the
            // cached SRV and A records stay.
            lock (recordLock) return instances.Remove(new DomainName(instanceName).ToString());
        }

        private void Send(IEnumerable<Question> questions)
        {
            var message = new Message();
            message.Questions.AddRange(questions);
            // An empty question list, as when every instance is resolved, or a closed transport
            // sends nothing.
            if (message.Questions.Count == 0 || !transport.IsConnected) return;
            try
            {
                transport.SendDataAsync(MdnsEndPoint, message.ToByteArray());
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
            }
        }

        public void DataReceivedCallback(object sender, UdpDataTransferEventArgs e)
        {
            if (e.Result != TransportResult.NoError || e.Buffer == null) return;
            var message = new Message();
            try
            {
                message.Read(e.Buffer, 0, e.BytesTransferred);
            }
            catch (Exception ex)
            {
                LogWarning($"mDNS: unreadable message from {e.RemoteEP}: {ex.Message}");
                return;
            }
            if (!message.IsResponse) return;

            var found = new List<BrowserResponseEventArgs>();
            var removed = new List<BrowserResponseEventArgs>();
            var missing = new List<Question>();
            lock (recordLock)
            {
                // Answers and additional records are read alike, since a responder may put SRV and
                // A records in either section.
                var records = message.Answers.Concat(message.AdditionalRecords).ToList();
                // The caches are filled before the PTR pass, so an instance whose SRV and A arrive
                // with its PTR is reported from that one message.
                foreach (var srv in records.OfType<SRVRecord>()) serviceRecords[srv.Name.ToString()] = srv;
                foreach (var a in records.OfType<ARecord>()) hostAddresses[a.Name.ToString()] = a.Address;

                foreach (var ptr in records.OfType<PTRRecord>())
                {
                    // A PTR counts only if its owner name equals a service that was asked for; all
                    // others are skipped.
                    string service = services.FirstOrDefault(s => ptr.Name == new DomainName(s));
                    if (service == null) continue;
                    string name = ptr.DomainName.ToString();
                    instances.TryGetValue(name, out Instance instance);
                    // TTL 0 is an mDNS goodbye: an unknown instance is ignored, and a known one is
                    // forgotten and reported through DomainRemoved only if QueryResponse had
                    // reported it.
                    if (ptr.TTL == TimeSpan.Zero)
                    {
                        if (instance == null) continue;
                        instances.Remove(name);
                        if (instance.Reported) removed.Add(Describe(name, instance.Service));
                        continue;
                    }
                    // A new or repeated PTR restarts the instance's lifetime with the new TTL and
                    // allows one more re-ask before it ages out.
                    if (instance == null) instances[name] = instance = new Instance { Service = service };
                    instance.Received = DateTime.UtcNow;
                    instance.Ttl = ptr.TTL;
                    instance.Requeried = false;
                }

                // Every unreported instance is checked, not just those in this message. For
                // example, a PTR alone yields an SRV question, and an SRV with no cached address
                // for its target yields an A question. Once both are cached, the instance is
                // reported, and it is reported only once.
                foreach (var entry in instances.Where(i => !i.Value.Reported))
                {
                    if (!serviceRecords.TryGetValue(entry.Key, out SRVRecord srv))
                        missing.Add(new Question { Name = entry.Key, Type = DnsType.SRV });
                    else if (!hostAddresses.ContainsKey(srv.Target.ToString()))
                        missing.Add(new Question { Name = srv.Target, Type = DnsType.A });
                    else
                    {
                        entry.Value.Reported = true;
                        found.Add(Describe(entry.Key, entry.Value.Service));
                    }
                }
            }
            // Questions and events go out after the lock is released; removals are raised before
            // new finds.
            Send(missing);
            foreach (var args in removed) DomainRemoved?.Marshall(this, args);
            foreach (var args in found) QueryResponse?.Marshall(this, args);
        }

        /// <summary>
        /// Event arguments for an instance; called under recordLock.
        /// </summary>
        private BrowserResponseEventArgs Describe(string name, string service)
        {
            // For a removal the SRV or the address may be absent, giving a null Address and port
            // 0.
            serviceRecords.TryGetValue(name, out SRVRecord srv);
            IPAddress address = null;
            if (srv != null) hostAddresses.TryGetValue(srv.Target.ToString(), out address);
            // The first label is the instance's own name, such as "Mixer A" from "Mixer
            // A._oca._tcp.local".
            string label = new DomainName(name).Labels[0];
            return new BrowserResponseEventArgs(service.TrimEnd('.'), label, address?.ToString(), srv?.Port ?? 0);
        }

        /// <summary>
        /// Drops expired instances and asks again for services whose records are getting old.
        /// </summary>
        private void HandleMaintenanceTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var removed = new List<BrowserResponseEventArgs>();
            var requery = new List<Question>();
            DateTime now = DateTime.UtcNow;
            lock (recordLock)
            {
                foreach (var entry in instances.ToList())
                {
                    TimeSpan age = now - entry.Value.Received;
                    if (age >= entry.Value.Ttl)
                    {
                        instances.Remove(entry.Key);
                        if (entry.Value.Reported) removed.Add(Describe(entry.Key, entry.Value.Service));
                    }
                    else if (!entry.Value.Requeried && age.Ticks >= entry.Value.Ttl.Ticks * 8 / 10)
                    {
                        // Past 80% of the TTL the service is re-asked once. With a TTL of 120 s,
                        // for example, the PTR question goes out at age 96 s, and the instance is
                        // dropped at 120 s unless a fresh PTR resets Received.
                        entry.Value.Requeried = true;
                        // Several aging instances of one service produce a single PTR question.
                        if (!requery.Any(q => q.Name == new DomainName(entry.Value.Service)))
                            requery.Add(new Question { Name = entry.Value.Service, Type = DnsType.PTR });
                    }
                }
            }
            Send(requery);
            foreach (var args in removed) DomainRemoved?.Marshall(this, args);
        }

        public void DataSentCallback(object sender, UdpDataTransferEventArgs e)
        {
        }

        public void NetworkStateChangedCallback(object sender, NetworkStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Stop runs first, so the group is left and the transport disconnected before the timer
        /// and transport are disposed.
        /// </summary>
        public void Dispose()
        {
            Stop();
            maintenanceTimer.Elapsed -= HandleMaintenanceTimerElapsed;
            maintenanceTimer.Dispose();
            transport.Dispose();
        }
    }
}
