using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Minonia.Transport;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    /// <summary>
    /// The controller for one MXE5 mixer. The control program creates it, calls Initialize with a
    /// controller ID and the mixer's address, initializes its block objects with that ID, then
    /// calls Connect. Every control the blocks registered is then found on the mixer by its role
    /// path and subscribed to, so the blocks' events carry the mixer's values.
    /// </summary>
    public class MXE5FlexibleApi : LoggingRoot
    {
        /// <summary>
        /// Object number of the mixer's root block, which finds objects by role.
        /// </summary>
        private const uint RootBlockONo = 100;

        protected Ocp1Gateway gateway;

        /// <summary>
        /// Role path → the control object registered under it.
        /// </summary>
        protected Dictionary<string, OcaRoot> deviceTree = new Dictionary<string, OcaRoot>();

        private OcaSubscriptionManager subscriptionManager;

        internal RamperControl[] VirtualAnalog { get; } = new RamperControl[100];
        internal ToggleControl[] VirtualLogic { get; } = new ToggleControl[100];

        public ushort ControllerID { get; private set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// Set by the blocks that use the mixer's fixed configuration.
        /// </summary>
        public bool RequiresFixedConfig { get; set; }

        public bool IsConnected => gateway != null && gateway.IsConnected;

        /// <summary>
        /// Registers this controller under its ID, so block objects can find it.
        /// </summary>
        public void Initialize(ushort controllerID, string ipAddress, int port)
        {
            ControllerID = controllerID;
            IPAddress = ipAddress;
            Port = port;
            MXE5Controllers.AddController(controllerID, this);
        }

        /// <summary>
        /// Builds the device tree from the initialized blocks and connects to the mixer.
        /// </summary>
        public void Connect()
        {
            if (gateway != null) Disconnect();

            NetworkInterface adapter = NetworkInformation.GetDefaultAdapter()
                ?? NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            gateway = new Ocp1Gateway(adapter, IPAddress, Port);
            gateway.ConnectionStateChanged += HandleConnectionStateChanged;
            subscriptionManager = new OcaSubscriptionManager(gateway);

            deviceTree.Clear();
            BuildDeviceTree();
            gateway.Connect();
        }

        public void Disconnect()
        {
            if (gateway == null) return;
            gateway.ConnectionStateChanged -= HandleConnectionStateChanged;
            gateway.Disconnect();
            gateway.Dispose();
            gateway = null;
            ResetState();
        }

        /// <summary>
        /// Registers the virtual analog and logic controls in use under virtual/analog/{slot} and
        /// virtual/logic/{slot}.
        /// </summary>
        protected virtual void BuildDeviceTree()
        {
            for (int i = 0; i < VirtualAnalog.Length; i++)
            {
                if (VirtualAnalog[i] != null) Register(string.Format("virtual/analog/{0}", i), VirtualAnalog[i].Control);
            }
            for (int i = 0; i < VirtualLogic.Length; i++)
            {
                if (VirtualLogic[i] != null) Register(string.Format("virtual/logic/{0}", i), VirtualLogic[i].Control);
            }
        }

        private void Register(string role, OcaRoot control)
        {
            control.Gateway = gateway;
            control.Role = role;
            deviceTree.Add(role, control);
        }

        private void HandleConnectionStateChanged(object sender, OcpConnectionStateChangedEventArgs e)
        {
            // Every other state but Connecting means the connection is gone.
            if (e.State == OcpConnectionState.Connected)
                SubscribeAll().SafeFireAndForget(ex => LogException(ex.ToString()));
            else if (e.State != OcpConnectionState.Connecting)
                ResetState();
        }

        /// <summary>
        /// Finds each control's object number by its role and subscribes to its property changes.
        /// </summary>
        private async Task SubscribeAll()
        {
            var rootBlock = new OcaBlock(gateway, RootBlockONo);
            foreach (var entry in deviceTree)
            {
                var result = await rootBlock.FindObjectsByRoleRecursive(new OcaString(entry.Key), OcaStringComparisonType.Exact,
                    new OcaClassID(), new OcaObjectSearchResultFlags()).ConfigureAwait(false);
                if (result.Status != OcaStatus.OK || result.Match.Count == 0)
                {
                    LogWarning(string.Format("MXE5 Controller error: no object with role {0} on the mixer", entry.Key));
                    continue;
                }
                entry.Value.ObjectNumber.Value = result.Match[0].ONo.Value;
                await entry.Value.AddPropertyChangedSubscription(subscriptionManager).ConfigureAwait(false);
            }
        }

        private void ResetState()
        {
            foreach (var control in deviceTree.Values) control.ResetState();
            subscriptionManager?.ClearSubscribers();
        }
    }
}
