using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// A configurable dynamic range control with stepwise linear (“straight-line”) mapping function.
    /// </summary>
    [OcaControlClass]
    public class OcaDynamicsCurve : OcaActuator
    {
        /// <summary>
        /// Audio Engineering Society identified class.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.16", 2);
        /// <summary>
        /// Class tree level used for all property and method IDs of this class, including
        /// setMultipleMethodID.
        /// </summary>
        private const UInt16 DefLevel = 4;
        private OcaValuePropertySync<OcaUInt8> nSegmentsProp;
        private OcaValuePropertySync<OcaValueList<OcaDBr>, OcaValueList<OcaDBz>> thresholdProp;
        private OcaValuePropertySync<OcaValueList<OcaFloat32>> slopeProp;
        private OcaValuePropertySync<OcaValueList<OcaFloat32>> kneeParameterProp;
        OcaValuePropertySync<OcaDB> dynamicGainCeilingProp;
        OcaValuePropertySync<OcaDB> dynamicGainFloorProp;


        /// <summary>
        /// Constructor without parameters.
        /// </summary>
        public OcaDynamicsCurve()
            : this(null, 0)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gateway">Ocp1 message processor instance.</param>
        public OcaDynamicsCurve(IOcpGateway gateway)
            : this(gateway, 0)
        {
        }

        /// <summary>
        /// Globally unique 32-bit OCA object identifier for the network device..
        /// </summary>
        public OcaDynamicsCurve(IOcpGateway gateway, UInt32 oNo)
            : base(gateway)
        {
            ClassName = "OcaDynamicsCurve";
            // Object number 0 is used when none is supplied, as with the parameterless and
            // gateway-only constructors.
            ObjectNumber.Value = oNo;
            // The trailing numbers are the property index, then the getter and setter method
            // indexes within level 4. The floor and ceiling properties pair property 5 with
            // methods 11/12 and property 6 with methods 9/10, so they are not in sequence and must
            // not be renumbered to match.
            nSegmentsProp = new OcaValuePropertySync<OcaUInt8>(this, nameof(nSegments), DefLevel, 1, 1, 2);
            thresholdProp = new OcaValuePropertySync<OcaValueList<OcaDBr>, OcaValueList<OcaDBz>>(this, nameof(Threshold), DefLevel, 2, 3, 4);
            slopeProp = new OcaValuePropertySync<OcaValueList<OcaFloat32>>(this, nameof(Slope), DefLevel, 3, 5, 6);
            kneeParameterProp = new OcaValuePropertySync<OcaValueList<OcaFloat32>>(this, nameof(KneeParameter), DefLevel, 4, 7, 8);
            dynamicGainFloorProp = new OcaValuePropertySync<OcaDB>(this, nameof(DynamicGainFloor), DefLevel, 5, 11, 12);
            dynamicGainCeilingProp = new OcaValuePropertySync<OcaDB>(this, nameof(DynamicGainCeiling), DefLevel, 6, 9, 10);
        }

        /// <summary>
        /// Gets the Property nSegments
        /// </summary>
        public byte nSegments { get { return nSegmentsProp.CurrentValue.Value; } }
        /// <summary>
        /// Property nSegments minimum value.
        /// </summary>
        public byte MinN { get { return nSegmentsProp.MinValue.Value; } }
        /// <summary>
        /// Property nSegments maximum value.
        /// </summary>
        public byte MaxN { get { return nSegmentsProp.MaxValue.Value; } }
        /// <summary>
        /// Triggers when nSegments value is changed.
        /// </summary>
        public event EventHandler NSegmentsChanged
        {
            // Handlers attach to the underlying property sync. The shared eventLock serialises add
            // and remove against other subscriptions on this object.
            add { lock (eventLock) { nSegmentsProp.ValueChanged += value; } }
            remove { lock (eventLock) { nSegmentsProp.ValueChanged -= value; } }
        }
        /// <summary>
        /// Requests the current value of nSegments from the device.
        /// </summary>
        /// <returns>OcaUInt8 status code with getter value.</returns>
        public async Task<(OcaStatus, byte)> GetNSegments()
        {
            // After the await, nSegments reads the cached value. On a failed status it returns
            // whatever was cached before, so callers should check the status first.
            var response = await nSegmentsProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, nSegmentsProp.ToString(), "GetNSegments");
            return (response, nSegments);
        }
        /// <summary>
        /// Requests the device to set a new value of nSegments.
        /// </summary>
        /// <returns>OcaUInt8 status code with setter value.</returns>
        public async Task<(OcaStatus, byte)> SetNSegments(byte value)
        {
            // The returned value is the cached one after the reply, not necessarily the value
            // passed in. If the device rejected or adjusted it, the old or device value comes
            // back.
            var response = await nSegmentsProp.SetValueAsync(new OcaUInt8(value)).ConfigureAwait(false);
            LogResponse(response, nSegmentsProp.ToString(), "SetNSegments");
            return (response, nSegments);
        }

        /// <summary>
        /// Gets the Property Threshold
        /// </summary>
        public List<OcaDBr> Threshold { get { return thresholdProp.CurrentValue.Items; } }
        /// <summary>
        /// Property Threshold minimum value.
        /// </summary>
        public List<OcaDBz> MinThreshold { get { return thresholdProp.MinValue.Items; } }
        /// <summary>
        /// Property Threshold maximum value.
        /// </summary>
        public List<OcaDBz> MaxThreshold { get { return thresholdProp.MaxValue.Items; } }
        /// <summary>
        /// Triggers when Threshold value is changed.
        /// </summary>
        public event EventHandler ThresholdChanged
        {
            add { lock (eventLock) { thresholdProp.ValueChanged += value; } }
            remove { lock (eventLock) { thresholdProp.ValueChanged -= value; } }
        }
        /// <summary>
        /// Requests the current value of Threshold from the device.
        /// </summary>
        /// <returns>OcaValueList< OcaDBr > status code with getter value.</returns>
        public async Task<(OcaStatus, List<OcaDBr>)> GetThreshold()
        {
            var response = await thresholdProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, thresholdProp.ToString(), "GetThreshold");
            return (response, Threshold);
        }
        /// <summary>
        /// Requests the device to set a new value of Threshold.
        /// </summary>
        /// <returns>OcaValueList< OcaDBr > status code with setter value.</returns>
        public async Task<(OcaStatus, List<OcaDBr>)> SetThreshold(OcaValueList<OcaDBr> value)
        {
            // The list is sent as given, with no clamping against MinThreshold or MaxThreshold and
            // no length check against nSegments.
            var response = await thresholdProp.SetValueAsync(value).ConfigureAwait(false);
            LogResponse(response, thresholdProp.ToString(), "SetThreshold");
            return (response, Threshold);
        }

        /// <summary>
        /// Gets the Property Slope
        /// </summary>
        public List<OcaFloat32> Slope { get { return slopeProp.CurrentValue.Items; } }
        /// <summary>
        /// Property Slope minimum value.
        /// </summary>
        public List<OcaFloat32> MinSlope { get { return slopeProp.MinValue.Items; } }
        /// <summary>
        /// Property Slope maximum value.
        /// </summary>
        public List<OcaFloat32> MaxSlope { get { return slopeProp.MaxValue.Items; } }
        /// <summary>
        /// Triggers when Slope value is changed.
        /// </summary>
        public event EventHandler SlopeChanged
        {
            add { lock (eventLock) { slopeProp.ValueChanged += value; } }
            remove { lock (eventLock) { slopeProp.ValueChanged -= value; } }
        }
        /// <summary>
        /// Requests the current value of Slope from the device.
        /// </summary>
        /// <returns>OcaValueList< OcaFloat32 > status code with getter value.</returns>
        public async Task<(OcaStatus, List<OcaFloat32>)> GetSlope()
        {
            var response = await slopeProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, slopeProp.ToString(), "GetSlope");
            return (response, Slope);
        }
        /// <summary>
        /// Requests the device to set a new value of Slope.
        /// </summary>
        /// <returns>OcaValueList< OcaFloat32 > status code with setter value.</returns>
        public async Task<(OcaStatus, List<OcaFloat32>)> SetSlope(OcaValueList<OcaFloat32> value)
        {
            var response = await slopeProp.SetValueAsync(value).ConfigureAwait(false);
            LogResponse(response, slopeProp.ToString(), "SetSlope");
            return (response, Slope);
        }

        /// <summary>
        /// Gets the Property KneeParameter
        /// </summary>
        public List<OcaFloat32> KneeParameter { get { return kneeParameterProp.CurrentValue.Items; } }
        /// <summary>
        /// Property KneeParameter minimum value.
        /// </summary>
        public List<OcaFloat32> MinKneeParameter { get { return kneeParameterProp.MinValue.Items; } }
        /// <summary>
        /// Property KneeParameter maximum value.
        /// </summary>
        public List<OcaFloat32> MaxKneeParameter { get { return kneeParameterProp.MaxValue.Items; } }
        /// <summary>
        /// Triggers when KneeParameter value is changed.
        /// </summary>
        public event EventHandler KneeParameterChanged
        {
            add { lock (eventLock) { kneeParameterProp.ValueChanged += value; } }
            remove { lock (eventLock) { kneeParameterProp.ValueChanged -= value; } }
        }
        /// <summary>
        /// Requests the current value of KneeParameter from the device.
        /// </summary>
        /// <returns>OcaValueList< OcaFloat32 > status code with getter value.</returns>
        public async Task<(OcaStatus, List<OcaFloat32>)> GetKneeParameter()
        {
            var response = await kneeParameterProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, kneeParameterProp.ToString(), "GetKneeParameter");
            return (response, KneeParameter);
        }
        /// <summary>
        /// Requests the device to set a new value of KneeParameter.
        /// </summary>
        /// <returns>OcaValueList< OcaFloat32 > status code with setter value.</returns>
        public async Task<(OcaStatus, List<OcaFloat32>)> SetKneeParameter(OcaValueList<OcaFloat32> value)
        {
            var response = await kneeParameterProp.SetValueAsync(value).ConfigureAwait(false);
            LogResponse(response, kneeParameterProp.ToString(), "SetKneeParameter");
            return (response, KneeParameter);
        }

        /// <summary>
        /// Gets the Property DynamicGainFloor
        /// </summary>
        public float DynamicGainFloor { get { return dynamicGainFloorProp.CurrentValue.Value; } }
        /// <summary>
        /// Property DynamicGainFloor minimum value.
        /// </summary>
        public float MinDynamicGainFloor { get { return dynamicGainFloorProp.MinValue.Value; } }
        /// <summary>
        /// Property DynamicGainFloor maximum value.
        /// </summary>
        public float MaxDynamicGainFloor { get { return dynamicGainFloorProp.MaxValue.Value; } }
        /// <summary>
        /// Triggers when DynamicGainFloor value is changed.
        /// </summary>
        public event EventHandler DynamicGainFloorChanged
        {
            add { lock (eventLock) { dynamicGainFloorProp.ValueChanged += value; } }
            remove { lock (eventLock) { dynamicGainFloorProp.ValueChanged -= value; } }
        }
        /// <summary>
        /// Requests the current value of DynamicGainFloor from the device.
        /// </summary>
        /// <returns>OcaDB status code with getter value.</returns>
        public async Task<(OcaStatus, float)> GetDynamicGainFloor()
        {
            var response = await dynamicGainFloorProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, dynamicGainFloorProp.ToString(), "GetDynamicGainFloor");
            return (response, DynamicGainFloor);
        }
        /// <summary>
        /// Requests the device to set a new value of DynamicGainFloor.
        /// </summary>
        /// <returns>OcaDB status code with setter value.</returns>
        public async Task<(OcaStatus, float)> SetDynamicGainFloor(float value)
        {
            var response = await dynamicGainFloorProp.SetValueAsync(new OcaDB(value)).ConfigureAwait(false);
            LogResponse(response, dynamicGainFloorProp.ToString(), "SetDynamicGainFloor");
            return (response, DynamicGainFloor);
        }

        /// <summary>
        /// Gets the Property DynamicGainCeiling
        /// </summary>
        public float DynamicGainCeiling { get { return dynamicGainCeilingProp.CurrentValue.Value; } }
        /// <summary>
        /// Property DynamicGainCeiling minimum value.
        /// </summary>
        public float MinDynamicGainCeiling { get { return dynamicGainCeilingProp.MinValue.Value; } }
        /// <summary>
        /// Property DynamicGainCeiling maximum value.
        /// </summary>
        public float MaxDynamicGainCeiling { get { return dynamicGainCeilingProp.MaxValue.Value; } }
        /// <summary>
        /// Triggers when DynamicGainCeiling value is changed.
        /// </summary>
        public event EventHandler DynamicGainCeilingChanged
        {
            add { lock (eventLock) { dynamicGainCeilingProp.ValueChanged += value; } }
            remove { lock (eventLock) { dynamicGainCeilingProp.ValueChanged -= value; } }
        }
        /// <summary>
        /// Requests the current value of DynamicGainCeiling from the device.
        /// </summary>
        /// <returns>OcaDB status code with getter value.</returns>
        public async Task<(OcaStatus, float)> GetDynamicGainCeiling()
        {
            var response = await dynamicGainCeilingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, dynamicGainCeilingProp.ToString(), "GetDynamicGainCeiling");
            return (response, DynamicGainCeiling);
        }
        /// <summary>
        /// Requests the device to set a new value of DynamicGainCeiling.
        /// </summary>
        /// <returns>OcaDB status code with setter value.</returns>
        public async Task<(OcaStatus, float)> SetDynamicGainCeiling(float value)
        {
            var response = await dynamicGainCeilingProp.SetValueAsync(new OcaDB(value)).ConfigureAwait(false);
            LogResponse(response, dynamicGainCeilingProp.ToString(), "SetDynamicGainCeiling");
            return (response, DynamicGainCeiling);
        }

        /// <summary>
        /// This command allows an unrestricted set of elements within the properties of nSegments; threshold; slope; kneeParameter; dynamicGainFloor; and dymanicGainCeiling to be set simultaneously. NOTE: This command is not available when the parameters object is operating in Full mode. 
        /// </summary>
        ///<param name="nSegments">OcaUInt8 - p.60, .
        /// <param name="threshold">OcaValueList< OcaDBr > - ; p.60 threshold[], .
        /// |<param name="slope">OcaValueList< OcaFloat32 > - ; p.60 slope[], .
        /// |<param name="kneeParameter">OcaValueList< OcaFloat32 > - ; p.60 kneeParameter[], .
        /// |<param name="dynamicGainCeiling">OcaDB - ; p.60 read-only, .
        /// |<param name="dynamicGainFloor">OcaDB - ; p.60 read-only.</param>
        public async Task<OcaStatus> SetMulitple(OcaParameterMask mask, OcaUInt8 nSegments, OcaValueList<OcaDBr> thresholdList, OcaValueList<OcaFloat32> slopeList, OcaValueList<OcaFloat32> kneeParameterList, OcaDB dynamicGainCeiling, OcaDB dynamicGainFloor)
        {
            if (mask == null)
                throw new ArgumentNullException(nameof(mask));
            // A mask with no bits set would send only the mask and change nothing, so it is
            // rejected before anything is built.
            if (mask.GetValue() < 1)
                throw new ArgumentOutOfRangeException(nameof(mask), "Mask must flag at least one parameter to be set.");

            // The count starts at 1 for the mask itself and rises by one per flagged parameter, so
            // it must stay in step with ParameterList.
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(mask);

            // Mask bits 0 to 5 map in order to nSegments, threshold, slope, kneeParameter, floor
            // and ceiling. Parameters are appended in bit order, so the floor goes before the
            // ceiling even though the signature lists the ceiling first. Reordering these blocks
            // changes the wire layout.
            if (mask.Pars.Get(0))
            {
                // A null argument is rejected only when its bit is set; unflagged arguments may be
                // null and are never sent.
                if (nSegments == null)
                    throw new ArgumentNullException(nameof(nSegments));

                p.ParameterCount++;
                p.ParameterList.Add(nSegments);
            }

            if (mask.Pars.Get(1))
            {
                if (thresholdList == null)
                    throw new ArgumentNullException("threshold");

                p.ParameterCount++;
                p.ParameterList.Add(thresholdList);
            }
            if (mask.Pars.Get(2))
            {
                if (slopeList == null)
                    throw new ArgumentNullException("slope");
                p.ParameterCount++;
                p.ParameterList.Add(slopeList);
            }
            if (mask.Pars.Get(3))
            {
                if (kneeParameterList == null)
                    throw new ArgumentNullException("kneeParameter");

                p.ParameterCount++;
                p.ParameterList.Add(kneeParameterList);
            }
            if (mask.Pars.Get(4))
            {
                if (dynamicGainFloor == null)
                    throw new ArgumentNullException(nameof(dynamicGainFloor));
                // A clamp to the advertised range is applied only when the range is non-empty (max
                // above min); with unknown or zero limits the value is sent as given. The caller's
                // OcaDB object is modified in place. Example: min -60, max 0, requested -80 gives
                // -60.
                if (MaxDynamicGainFloor > MinDynamicGainFloor)
                    dynamicGainFloor.Value = Math.Min(MaxDynamicGainFloor, Math.Max(dynamicGainFloor.Value, MinDynamicGainFloor));
                p.ParameterCount++;
                p.ParameterList.Add(dynamicGainFloor);
            }
            if (mask.Pars.Get(5))
            {
                if (dynamicGainCeiling == null)
                    throw new ArgumentNullException(nameof(dynamicGainCeiling));
                // Same clamp as for the floor: only when max exceeds min, and it overwrites the
                // caller's object. Example: min 0, max 20, requested 25 gives 20.
                if (MaxDynamicGainCeiling > MinDynamicGainCeiling)
                    dynamicGainCeiling.Value = Math.Min(MaxDynamicGainCeiling, Math.Max(dynamicGainCeiling.Value, MinDynamicGainCeiling));
                p.ParameterCount++;
                p.ParameterList.Add(dynamicGainCeiling);
            }

            // The command is routed through nSegmentsProp only as a carrier. Method 4.13 is a
            // class-level method, and no local property value is updated here; the cached values
            // change only on later gets or change notifications.
            var response = await nSegmentsProp.ExecuteCommand(setMultipleMethodID, p).ConfigureAwait(false);
            // The empty property name marks this as a multi-property command in the log.
            LogResponse(response, "", "SetMulitple");
            return response;
        }

        /// <summary>
        /// Gets the initial property values of the device.
        /// </summary>
        /// <returns>Void.</returns>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // All six reads start concurrently and are not awaited, so the properties fill in no
            // fixed order. Failures are only logged, and a property may keep its default until its
            // reply arrives.
            GetNSegments().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetThreshold().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetSlope().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetKneeParameter().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetDynamicGainFloor().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetDynamicGainCeiling().SafeFireAndForget(ex => LogException(ex.ToString()));
        }

        private readonly OcaMethodID setMultipleMethodID = new OcaMethodID(DefLevel, 13);





    }



}
