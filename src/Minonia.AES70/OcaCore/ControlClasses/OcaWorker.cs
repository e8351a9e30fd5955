/*
 * Client-side mirror of a remote worker object: the constructor builds one property sync object
 * each for Enabled, Ports, Label, Owner and Latency, and the public getters read only the value
 * those objects currently cache. Each Get/Set method awaits its sync object, logs the status with
 * the property's text, then returns the status together with the cached value. Port and path
 * commands that are not plain property reads go through ExecuteCommand with the method IDs
 * declared below. Event accessors attach handlers directly to the matching sync object's
 * ValueChanged while holding the shared eventLock.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Schema;

using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    public abstract class OcaWorker : OcaRoot
    {
        /// <summary>
        /// Definition level shared by every method ID and property sync here; an ID is the pair
        /// (level, index), so addPortMethodID below is method 2.3.
        /// </summary>
        private const ushort DefLevel = 2;

        /// <summary>
        /// The indices 3, 4, 6, 7 and 13 sit in the gaps left by the getter and setter indices 1,
        /// 2, 5, 8, 9, 10, 11 and 12 that the constructor hands to the property syncs.
        /// </summary>
        private OcaMethodID addPortMethodID = new OcaMethodID(DefLevel, 3);
        private OcaMethodID deletePortMethodID = new OcaMethodID(DefLevel, 4);
        private OcaMethodID getPortNameMethodID = new OcaMethodID(DefLevel, 6);
        private OcaMethodID setPortNameMethodID = new OcaMethodID(DefLevel, 7);
        private OcaMethodID getPathMethodID = new OcaMethodID(DefLevel, 13);

        private OcaPropertySync<OcaBoolean> enabledProp;
        private OcaPropertySync<OcaList<OcaPort>> portsProp;
        private OcaPropertySync<OcaString> labelProp;
        private OcaPropertySync<OcaONo> ownerProp;
        private OcaValuePropertySync<OcaTimeInterval> latencyProp;

        #region Constructors

        protected OcaWorker(IOcpGateway gateway) : base(gateway)
        {
            // The numbers after DefLevel are property index, getter index and setter index, so
            // Enabled is property 2.1 read with method 2.1 and written with method 2.2.
            this.enabledProp = new OcaPropertySync<OcaBoolean>(this, "Enabled", DefLevel, 1, 1, 2);
            // Ports and Owner pass 0 as the setter index, and no Set method in this class exists
            // for them; the port list is changed only through AddPort and DeletePort.
            this.portsProp = new OcaPropertySync<OcaList<OcaPort>>(this, "Ports", DefLevel, 2, 5, 0);
            this.labelProp = new OcaPropertySync<OcaString>(this, "Label", DefLevel, 3, 8, 9);
            this.ownerProp = new OcaPropertySync<OcaONo>(this, "Owner", DefLevel, 4, /* readonly   = */ 10, 0);
            this.latencyProp = new OcaValuePropertySync<OcaTimeInterval>(this, "Latency", DefLevel, 5, 11, 12);
        }

        #endregion

        #region OcaBase Properties

        public bool Enabled
        {
            get { return this.enabledProp.CurrentValue.Value; }
        }

        public event EventHandler EnabledChanged
        {
            add { lock (eventLock) this.enabledProp.ValueChanged += value; }
            remove { lock (eventLock) this.enabledProp.ValueChanged -= value; }
        }

        /// <summary>
        /// The returned bool is read from the cache after the await, so a failed status comes back
        /// paired with whatever value was cached before.
        /// </summary>
        public async Task<(OcaStatus, bool)> GetEnabled()
        {
            var response = await this.enabledProp.GetValueAsync().ConfigureAwait(false);

            LogResponse(response, this.enabledProp.ToString(), nameof(GetEnabled));
            return (response, this.Enabled);
        }

        public async Task<(OcaStatus, bool)> SetEnabled(bool enabled)
        {
            // Returns the cached value after the call rather than the argument, so the caller sees
            // what the sync object holds, not what was requested.
            var response = await this.enabledProp.SetValueAsync(new OcaBoolean(enabled)).ConfigureAwait(false);

            LogResponse(response, this.enabledProp.ToString(), nameof(SetEnabled));
            return (response, this.Enabled);
        }


        public OcaList<OcaPort> Ports { get { return this.portsProp.CurrentValue; } }
        public event EventHandler PortsChanged
        {
            add { lock (eventLock) this.portsProp.ValueChanged += value; }
            remove { lock (eventLock) this.portsProp.ValueChanged -= value; }
        }

        public async Task<(OcaStatus, OcaPortID)> AddPort(string label, OcaPortMode mode)
        {
            // Parameter order is fixed: label first, then the mode cast to a byte-sized enum item,
            // matching the count of 2 given here.
            var parameters = new Ocp1OutboundParameters(2);
            parameters.ParameterList.Add(new OcaString(label));
            parameters.ParameterList.Add(new OcaEnumItem((byte)mode));

            var response = await portsProp.ExecuteCommand<OcaPortID>(this.addPortMethodID, parameters).ConfigureAwait(false);
            LogResponse(response.Item1, response.Item2.ToString(), nameof(AddPort));
            return response;
        }

        public async Task<OcaStatus> DeletePort(OcaPortID portId)
        {
            var parameters = new Ocp1OutboundParameters(1);
            parameters.ParameterList.Add(portId);

            // The non-generic ExecuteCommand yields only a status; the cached Ports list is not
            // reloaded by this method.
            var response = await this.portsProp.ExecuteCommand(this.deletePortMethodID, parameters).ConfigureAwait(false);
            LogResponse(response, portId.ToString(), nameof(DeletePort));
            return response;
        }

        public async Task<(OcaStatus, OcaList<OcaPort>)> GetPorts()
        {
            var response = await this.portsProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, ":", nameof(GetPorts));
            // The status line is logged with ":" as its detail, and each cached port then follows
            // on its own verbose line.
            foreach (var item in Ports.Items)
                LogVerbose($"\t {item}");
            return (response, this.Ports);
        }


        public async Task<(OcaStatus, string)> GetPortName(OcaPortID portId)
        {
            var parameters = new Ocp1OutboundParameters(1);
            parameters.ParameterList.Add(portId);

            var response = await this.portsProp.ExecuteCommand<OcaString>(this.getPortNameMethodID, parameters).ConfigureAwait(false);
            LogResponse(response.Item1, "[Name:" + response.Item2.Value + "]", nameof(GetPortName));

            // Unwraps the OcaString so callers get a plain string.
            return (response.Item1, response.Item2.Value);
        }

        public async Task<(OcaStatus, string)> SetPortName(OcaPortID portId, string name)
        {
            var parameters = new Ocp1OutboundParameters(2);
            parameters.ParameterList.Add(portId);
            parameters.ParameterList.Add(new OcaString(name));

            var response = await this.portsProp.ExecuteCommand(this.setPortNameMethodID, parameters).ConfigureAwait(false);
            LogResponse(response, "[Name:" + name + "]", nameof(SetPortName));
            // Echoes the requested name back; nothing is read from the device after the set.
            return (response, name);
        }

        public string Label
        {
            get { return this.labelProp.CurrentValue.Value; }
        }

        public event EventHandler LabelChanged
        {
            add { lock (eventLock) this.labelProp.ValueChanged += value; }
            remove { lock (eventLock) this.labelProp.ValueChanged -= value; }
        }

        public async Task<(OcaStatus, string)> GetLabel()
        {
            var response = await this.labelProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, this.labelProp.ToString(), nameof(GetLabel));

            return (response, this.Label);
        }

        public async Task<(OcaStatus, string)> SetLabel(string label)
        {
            var response = await this.labelProp.SetValueAsync(new OcaString(label)).ConfigureAwait(false);
            LogResponse(response, this.labelProp.ToString(), nameof(SetLabel));

            return (response, this.Label);
        }

        public uint Owner
        {
            get { return this.ownerProp.CurrentValue.Value; }
        }

        public event EventHandler OwnerChanged
        {
            add { lock (eventLock) this.ownerProp.ValueChanged += value; }
            remove { lock (eventLock) this.ownerProp.ValueChanged -= value; }
        }

        public async Task<(OcaStatus, uint)> GetOwner()
        {
            var response = await this.ownerProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, this.ownerProp.ToString(), nameof(GetOwner));

            return (response, this.Owner);
        }

        /// <summary>
        /// Latency is an OcaValuePropertySync, which also carries a minimum and maximum alongside
        /// the current value, exposed as MinLatency and MaxLatency.
        /// </summary>
        public float Latency => this.latencyProp.CurrentValue.Value;
        public float MinLatency => this.latencyProp.MinValue.Value;
        public float MaxLatency => this.latencyProp.MaxValue.Value;

        public event EventHandler LatencyChanged
        {
            add { lock (eventLock) this.latencyProp.ValueChanged += value; }
            remove { lock (eventLock) this.latencyProp.ValueChanged -= value; }
        }

        public async Task<(OcaStatus, float)> GetLatency()
        {
            var response = await this.latencyProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, this.latencyProp.ToString(), nameof(GetLatency));

            return (response, this.Latency);
        }

        public async Task<(OcaStatus, float)> SetLatency(float latency)
        {
            // The float is wrapped in an OcaTimeInterval before sending; the returned float is
            // again the cached value after the call.
            var response = await this.latencyProp.SetValueAsync(new OcaTimeInterval(latency)).ConfigureAwait(false);
            LogResponse(response, this.latencyProp.ToString(), nameof(SetLatency));

            return (response, this.Latency);
        }


        public async Task<(OcaStatus, OcaNamePath, OcaONoPath)> GetPath()
        {
            // Sends no parameters and expects two results: Item2 is the path of names and Item3
            // the path of object numbers.
            var response = await this.ownerProp.ExecuteCommand<OcaNamePath, OcaONoPath>(this.getPathMethodID).ConfigureAwait(false);
            LogResponse(response.Item1, ":", nameof(GetPath));
            // Path items are logged only on an OK status; on other statuses just the status line
            // is written.
            if (response.Item1 == OcaStatus.OK)
            {
                foreach (var item in response.Item2.Value.Items)
                    LogVerbose("\t " + item.Value);
                foreach (var item in response.Item3.Value.Items)
                    LogVerbose($"\t {item.Value}");
            }

            return response;
        }

        #endregion

        /// <summary>
        /// Adds no property loading of its own at this level; OcaSensor's override calls this first
        /// and then starts its reading-state fetch.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
        }
    }
}
