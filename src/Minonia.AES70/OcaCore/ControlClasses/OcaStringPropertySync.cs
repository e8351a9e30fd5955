using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{

    /// <summary>
    /// Represents a property container for OCA string properties, managing value and maximum length.
    /// </summary>
    /// <typeparam name="T">The type that inherits from OcaStringTypeBase.</typeparam>
    public class OcaStringPropertySync<T> : OcaPropertySync<T>
        where T : OcaStringTypeBase
    {
        /// <summary>
        /// Defaults to a new OcaUInt16 so it is never null before GetMaxLenAsync succeeds.
        /// </summary>
        public OcaUInt16 MaxLen { get; protected set; } = new OcaUInt16();

        /// <summary>
        /// OcaStringPropertySync constructor
        /// </summary>
        /// <param name="parent">owner class</param>
        /// <param name="name">string descriptor</param>
        /// <param name="defLevel">definition level</param>
        /// <param name="getterMethodIndex">Getter</param>
        /// <param name="setterMethodIndex">Setter (not defined for this class)</param>
        /// <remarks>
        /// This class is intended to be used with the OCA string properties.
        /// It passes 0 for the setter method index of the base class.
        /// </remarks>
        public OcaStringPropertySync(OcaRoot parent, string name, ushort defLevel, ushort getterMethodIndex = 1, ushort setterMethodIndex = 0)
                  : base(parent, name, defLevel, getterMethodIndex, setterMethodIndex, 0)
        { }

        /// <summary>
        /// Gets the maximum length of the property value.
        /// </summary>
        /// <param name="methodID">The OCA method ID to use for the request.</param>
        /// <returns>The OCA status code indicating the result of the operation.</returns>
        public async Task<OcaStatus> GetMaxLenAsync(OcaMethodID methodID)
        {
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(new Ocp1NullParam());
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, methodID, p).ConfigureAwait(false);
            // MaxLen keeps its old value when the device returns an error.
            if (response.StatusCode == OcaStatus.OK) MaxLen.Decode(response.Parameters.Parameters, 0);
            return response.StatusCode;
        }

        /// <summary>
        /// Sets the maximum length of the OCA property asynchronously.
        /// </summary>
        /// <remarks>
        /// This method sets the maximum length attribute of an OCA property.
        /// </remarks>
        /// <param name="methodID">The OCA method ID to use for the request.</param>
        /// <param name="maxLen">The OcaUInt16 value representing the new maximum length.</param>
        /// <returns>The OCA status code indicating the result of the operation.</returns>
        public async Task<OcaStatus> SetMaxLenAsync(OcaMethodID methodID, OcaUInt16 maxLen)
        {
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(maxLen);
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, methodID, p).ConfigureAwait(false);
            // Stores the caller's instance as MaxLen, with no change event raised.
            if (response.StatusCode == OcaStatus.OK) MaxLen = maxLen;
            return response.StatusCode;
        }
    }
}
