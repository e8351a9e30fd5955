/*
 * Client-side proxy base for an AES70 agent, mirroring its Label and Owner properties through
 * OcaPropertySync objects and sending the GetPath command. Each Get/Set method awaits the sync
 * object, logs the status and returns that status with the value the sync object holds at that
 * moment. Change events are attached directly to the sync objects' ValueChanged under the shared
 * eventLock.
 */
using Minonia.AES70.OcaCore.ControlDatatypes;
using System;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    public abstract class OcaAgent : OcaRoot
    {
        /// <summary>
        /// Definition level 2 is paired with a method index to form this class's method IDs, e.g.
        /// GetPath is (2, 4).
        /// </summary>
        private const ushort DefLevel = 2;
        private OcaPropertySync<OcaString> labelProp;
        private OcaPropertySync<OcaONo> ownerProp;
        private OcaMethodID getPathMethodID = new OcaMethodID(DefLevel, 4);

        protected OcaAgent(IOcpGateway gateway) : base(gateway)
        {
            this.labelProp = new OcaPropertySync<OcaString>(parent: this, name: nameof(Label),
                defLevel: DefLevel, propertyIndex: 1, getterMethodIndex: 1, setterMethodIndex: 2);
            // Owner has only a getter index here, and the class exposes no SetOwner.
            this.ownerProp = new OcaPropertySync<OcaONo>(parent: this, name: nameof(Owner),
                defLevel: DefLevel, propertyIndex: 2, getterMethodIndex: 3, 0);
        }

        // OcaAgent.Label: OcaString
        public string Label => this.labelProp.CurrentValue.Value;

        public event EventHandler LabelChanged
        {
            // Handlers go straight onto the sync object's ValueChanged; the lock serializes add
            // and remove with every other subscription guarded by eventLock.
            add { lock (eventLock) { this.labelProp.ValueChanged += value; } }
            remove { lock (eventLock) { this.labelProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, string)> GetLabel()
        {
            var response = await this.labelProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, this.labelProp.ToString(), nameof(this.GetLabel));
            // Label is read after the await, so the string returned is whatever the sync object
            // holds then, even when the status is not OK.
            return (response, Label);
        }

        public async Task<(OcaStatus, string)> SetLabel(string label)
        {
            var response = await this.labelProp.SetValueAsync(new OcaString(label)).ConfigureAwait(false);
            LogResponse(response, this.labelProp.ToString(), nameof(this.SetLabel));
            return (response, Label);
        }

        // OcaAgent.Owner: OcaONo
        public uint Owner => this.ownerProp.CurrentValue.Value;

        public event EventHandler OwnerChanged
        {
            add { lock (eventLock) { this.ownerProp.ValueChanged += value; } }
            remove { lock (eventLock) { this.ownerProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, uint)> GetOwner()
        {
            var response = await this.ownerProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, this.ownerProp.ToString(), nameof(GetOwner));
            return (response, Owner);
        }

        public async Task<(OcaStatus, OcaNamePath, OcaONoPath)> GetPath()
        {
            // ExecuteCommand returns a triple: Item1 is the status, Item2 the name path, Item3 the
            // object-number path.
            var response = await this.ownerProp.ExecuteCommand<OcaNamePath, OcaONoPath>(this.getPathMethodID).ConfigureAwait(false);
            LogResponse(response.Item1, ":", nameof(GetPath));
            // Path items are logged only on OK, since the path values are only walked when the
            // call succeeded.
            if (response.Item1 == OcaStatus.OK)
            {
                foreach (ControlDatatypes.OcaString n in response.Item2.Value.Items)
                    LogVerbose("\t " + n.Value);
                foreach (ControlDatatypes.OcaONo o in response.Item3.Value.Items)
                    LogVerbose(string.Format("\t {0}", o.Value));
            }
            return (response.Item1, response.Item2, response.Item3);
        }

        protected override void GetInitialValue()
        {
            base.GetInitialValue();
        }
    }
}
