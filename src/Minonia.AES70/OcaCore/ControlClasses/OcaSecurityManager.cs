/*
 * Drives a device's security manager: each public method sends one command and returns the
 * device's status. Every command goes through the single SecureControlData property object, whose
 * level-3 methods are indexed 1 to 5. The enable and disable calls change the cached flag only on
 * an OK reply, so SecureControlData shows the last confirmed change. The pre-shared key calls send
 * an identity (and, for add and change, a key) and leave the cached flag alone.
 */
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Reference:
    /// https://docs.aes.org/publish/content/d1-_-4-08-2017-audio-escape-#10-Security%20Manager%20Class
    /// </summary>
    [OcaControlClass]
    public class OcaSecurityManager : OcaManager
    {
        public static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.3.2", 2);

        /// <summary>
        /// Holds the cached security flag and also serves as the channel for every command this
        /// class sends.
        /// </summary>
        private OcaPropertySync<OcaBoolean> secureControlDataProp;

        // 1.3.2.3.7.3 Reference to default levels:
        // https://docs.aes.org/publish/content/d1-_-4-08-2017-audio-escape-Default_object_numbers.pdf

        // Level #3 -
        // https://docs.aes.org/publish/content/d1-_-4-08-2017-audio-escape-Default_object_numbers.pdf
        private const ushort DefLevel = 3;

        // Methods
        private OcaMethodID enableControlSecurityMethodId = new OcaMethodID(DefLevel, 1);
        private OcaMethodID disableControlSecurityMethodId = new OcaMethodID(DefLevel, 2);
        private OcaMethodID changePreSharedKeyMethodId = new OcaMethodID(DefLevel, 3);
        private OcaMethodID addPreSharedKeyMethodId = new OcaMethodID(DefLevel, 4);
        private OcaMethodID deletePreSharedKeyMethodId = new OcaMethodID(DefLevel, 5);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway"></param>
        public OcaSecurityManager(IOcpGateway gateway) : base(gateway)
        {
            ClassName = "OcaSecurityManager";
            ObjectNumber = OcaManagerDefaultObjectNumbers.SecurityManager;
            // The property sits at index 1 on the same level 3 as the command methods.
            secureControlDataProp = new OcaPropertySync<OcaBoolean>(this, "SecureControlData", DefLevel, 1);
        }

        /// <summary>
        /// Reads the cached value without asking the device, so it is only as fresh as the last
        /// assignment.
        /// </summary>
        public bool SecureControlData => secureControlDataProp.CurrentValue.Value;

        public async Task<OcaStatus> EnableControlSecurity()
        {
            var response = await secureControlDataProp.ExecuteCommand(enableControlSecurityMethodId).ConfigureAwait(false);
            LogResponse(response);
            // On any non-OK status the cache keeps its old value; for example, a rejected enable
            // leaves SecureControlData false if it was false.
            if (response == OcaStatus.OK) secureControlDataProp.AssignValue(new OcaBoolean(true));
            return response;
        }

        public async Task<OcaStatus> DisableControlSecurity()
        {
            var response = await secureControlDataProp.ExecuteCommand(disableControlSecurityMethodId).ConfigureAwait(false);
            LogResponse(response);
            // Mirrors the enable case: only an OK reply clears the cached flag.
            if (response == OcaStatus.OK) secureControlDataProp.AssignValue(new OcaBoolean(false));
            return response;
        }

        public async Task<OcaStatus> ChangePreSharedKey(OcaString identity, OcaBlob newKey)
        {
            // The capacity of 2 matches the two arguments, and the order added (identity, then
            // key) is the order they are sent in.
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(2);
            p.ParameterList.Add(identity);
            p.ParameterList.Add(newKey);
            var response = await secureControlDataProp.ExecuteCommand(changePreSharedKeyMethodId, p).ConfigureAwait(false);
            LogResponse(response);
            return response;
        }

        public async Task<OcaStatus> AddPreSharedKey(OcaString identity, OcaBlob newKey)
        {
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(2);
            p.ParameterList.Add(identity);
            p.ParameterList.Add(newKey);

            var response = await secureControlDataProp.ExecuteCommand(addPreSharedKeyMethodId, p).ConfigureAwait(false);
            LogResponse(response);
            return response;
        }

        public async Task<OcaStatus> DeletePreSharedKey(OcaString identity)
        {
            // Deletion needs only the identity, so the list holds a single parameter.
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(identity);
            var response = await secureControlDataProp.ExecuteCommand(deletePreSharedKeyMethodId, p).ConfigureAwait(false);
            LogResponse(response);
            return response;
        }
    }
}
