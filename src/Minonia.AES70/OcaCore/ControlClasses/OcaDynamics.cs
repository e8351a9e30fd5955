using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
using System;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// AES70-2018 OcaDynamics control class, per clause 14.4.2.
    /// </summary>
	[OcaControlClass]
	public class OcaDynamics : OcaActuator
	{
		#region "Oca" Property Names, Default Values, and Event Backers

		/// <summary>
		/// Declared for this class's level in the hierarchy. The property constructors pass the
		/// literal 4 rather than this constant.
		/// </summary>
		private const UInt16 DefLevel = 4;

        private OcaPropertySync<OcaBoolean> triggerProp;
        private OcaValuePropertySync<OcaDB> dynamicGainProp;
		private OcaPropertySync<OcaEnumItem> functionProp;
		private OcaValuePropertySync<OcaFloat32> ratioProp;
		private OcaValuePropertySync<OcaDBr, OcaDBz> thresholdProp;
		private OcaPropertySync<OcaEnumItem> thresholdPresentationUnitsProp;
		private OcaPropertySync<OcaEnumItem> detectorLawProp;
		private OcaValuePropertySync<OcaTimeInterval> attackTimeProp;
		private OcaValuePropertySync<OcaTimeInterval> releaseTimeProp;
		private OcaValuePropertySync<OcaTimeInterval> holdTimeProp;
		private OcaValuePropertySync<OcaDB> dynamicGainCeilingProp;
		private OcaValuePropertySync<OcaDB> dynamicGainFloorProp;
		private OcaValuePropertySync<OcaFloat32> kneeParameterProp;
		private OcaValuePropertySync<OcaFloat32> slopeProp;
		#endregion

		#region "Oca" Properties

		/// <summary>
		/// OcaDynamics Triggered read-only property, per clause 14.4.2.4.1.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetTriggered() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetTriggered()"/>
		public bool Triggered => triggerProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics Triggered PropertyChanged event, per clause 14.4.2.4.1.
		/// </summary>
		public event EventHandler TriggeredChanged { add { lock (OcaRoot.eventLock) triggerProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) triggerProp.ValueChanged -= value; } }
		/// <summary>
		/// GetTriggered method, per clause 14.4.2.4.1.
		/// </summary>
		/// <returns>OcaBoolean</returns>
		public async Task<(OcaStatus status, bool value)> GetTriggered()
		{
			// The status is returned next to the local copy as it stands after the call. On a
			// failed status that copy still holds the earlier value, so check the status before
			// trusting the value.
			var response = await this.triggerProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.triggerProp.ToString(), "GetTriggered");
			return (response, this.Triggered);
		}


		/// <summary>
		/// OcaDynamics DynamicGain read-only property, per clause 14.4.2.4.2.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetDynamicGain() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetDynamicGain()"/>
		public float DynamicGain => dynamicGainProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics DynamicGain PropertyChanged event, per clause 14.4.2.4.2.
		/// </summary>
		public event EventHandler DynamicGainChanged { add { lock (OcaRoot.eventLock) dynamicGainProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) dynamicGainProp.ValueChanged -= value; } }
		/// <summary>
		/// GetDynamicGain method, per clause 14.4.2.4.2.
		/// </summary>
		/// <returns>OcaDB</returns>
		public async Task<(OcaStatus status, float value)> GetDynamicGain()
		{
			var response = await this.dynamicGainProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.dynamicGainProp.ToString(), "GetDynamicGain");
			return (response, this.DynamicGain);
		}


		/// <summary>
		/// OcaDynamics Function read-write property, per clause 14.4.2.4.3.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetFunction() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetFunction()"/>
		/// <seealso cref="SetFunction(OcaDynamicsFunction)"/>
		public OcaDynamicsFunction Function => (OcaDynamicsFunction)functionProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics FunctionDescription read-only property.
		/// </summary>
		public string FunctionDescription => ((OcaDynamicsFunction)functionProp.CurrentValue.Value).GetDescription();
		/// <summary>
		/// OcaDynamics Function PropertyChanged event, per clause 14.4.2.4.3.
		/// </summary>
		public event EventHandler FunctionChanged { add { lock (OcaRoot.eventLock) functionProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) functionProp.ValueChanged -= value; } }
		/// <summary>
		/// GetFunction method, per clause 14.4.2.4.3.
		/// </summary>
		/// <returns>OcaDynamicsFunction</returns>
		public async Task<(OcaStatus status, OcaDynamicsFunction value)> GetFunction()
		{
			var response = await this.functionProp.GetValueAsync().ConfigureAwait(false);
			// The log uses the enum description rather than the property text, so the entry shows
			// a readable function name.
			LogResponse(response, this.FunctionDescription, "GetFunction");
			return (response, this.Function);
		}
		/// <summary>
		/// SetFunction method, per clause 14.4.2.4.3.
		/// </summary>
		/// <param name="value">OcaDynamicsFunction</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, OcaDynamicsFunction value)> SetFunction(OcaDynamicsFunction value)
		{
			// The enum is sent as a single byte item. Only values that fit in a byte are valid on
			// the wire.
			var response = await this.functionProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
			LogResponse(response, this.FunctionDescription, "SetFunction");
			// The value returned is the local copy after the set, which may differ from the
			// requested value if the device rejected or adjusted it.
			return (response, this.Function);
		}


		/// <summary>
		/// OcaDynamics Ratio read-write property, per clause 14.4.2.4.4.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetRatio() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetRatio()"/>
		/// <seealso cref="SetRatio(float)"/>
		public float Ratio => ratioProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics Ratio MinValue read-only property.
		/// </summary>
		public float MinRatio => ratioProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics Ratio MaxValue read-only property.
		/// </summary>
		public float MaxRatio => ratioProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics Ratio PropertyChanged event, per clause 14.4.2.4.4.
		/// </summary>
		public event EventHandler RatioChanged { add { lock (OcaRoot.eventLock) ratioProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) ratioProp.ValueChanged -= value; } }
		/// <summary>
		/// GetRatio method, per clause 14.4.2.4.4.
		/// </summary>
		/// <returns>OcaFloat32</returns>
		public async Task<(OcaStatus status, float value)> GetRatio()
		{
			var response = await this.ratioProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.ratioProp.ToString(), "GetRatio");
			return (response, this.Ratio);
		}
		/// <summary>
		/// SetRatio method, per clause 14.4.2.4.4.
		/// </summary>
		/// <param name="value">OcaFloat32</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, float value)> SetRatio(float value)
		{
			// The ratio is sent as given. Unlike SetMulitple, this path applies no client-side
			// clamp, so range checks are left to the device.
			var response = await this.ratioProp.SetValueAsync(new OcaFloat32(value)).ConfigureAwait(false);
			LogResponse(response, this.ratioProp.ToString(), "SetRatio");
			return (response, this.Ratio);
		}


		/// <summary>
		/// OcaDynamics Threshold read-write property, per clause 14.4.2.4.5.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetThreshold() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetThreshold()"/>
		/// <seealso cref="SetThreshold(OcaDBr)"/>
		public OcaDBr Threshold => thresholdProp.CurrentValue;
        /// <summary>
        /// OcaDynamics Threshold (value component) read-only property, per clause 14.4.2.4.5.
        /// </summary>
        public float ThresholdValue => thresholdProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics Threshold (reference component) read-only property, per clause 14.4.2.4.5.
		/// </summary>
		public float Reference => thresholdProp.CurrentValue.Ref;
		/// <summary>
		/// OcaDynamics Threshold MinValue read-only property.
		/// </summary>
		public float MinThreshold => thresholdProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics Threshold MaxValue read-only property.
		/// </summary>
		public float MaxThreshold => thresholdProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics Threshold PropertyChanged event, per clause 14.4.2.4.5.
		/// </summary>
		public event EventHandler ThresholdChanged { add { lock (OcaRoot.eventLock) thresholdProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) thresholdProp.ValueChanged -= value; } }
		/// <summary>
		/// GetThreshold method, per clause 14.4.2.4.5.
		/// </summary>
		/// <returns>OcaDBr</returns>
		public async Task<(OcaStatus status, OcaDBr value)> GetThreshold()
		{
			var response = await this.thresholdProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.thresholdProp.ToString(), "GetThreshold");
			return (response, this.Threshold);
		}
		/// <summary>
		/// SetThreshold method, per clause 14.4.2.4.5.
		/// </summary>
		/// <param name="value">OcaDBr</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, OcaDBr value)> SetThreshold(OcaDBr value)
		{
			// The OcaDBr is passed through as is, carrying both its value and reference parts. No
			// clamp is applied here.
			var response = await this.thresholdProp.SetValueAsync(value).ConfigureAwait(false);
			LogResponse(response, this.thresholdProp.ToString(), "SetThreshold");
			return (response, this.Threshold);
		}


		/// <summary>
		/// OcaDynamics ThresholdPresentationUnits read-write property, per clause 14.4.2.4.6.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetThresholdPresentationUnits() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetThresholdPresentationUnits()"/>
		/// <seealso cref="SetThresholdPresentationUnits(OcaPresentationUnit)"/>
		public OcaPresentationUnit ThresholdPresentationUnits => (OcaPresentationUnit)thresholdPresentationUnitsProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics ThresholdPresentationUnitsDescription read-only property.
		/// </summary>
		public string ThresholdPresentationUnitsDescription => ((OcaPresentationUnit)thresholdPresentationUnitsProp.CurrentValue.Value).GetDescription();
		/// <summary>
		/// OcaDynamics ThresholdPresentationUnits PropertyChanged event, per clause 14.4.2.4.6.
		/// </summary>
		public event EventHandler ThresholdPresentationUnitsChanged { add { lock (OcaRoot.eventLock) thresholdPresentationUnitsProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) thresholdPresentationUnitsProp.ValueChanged -= value; } }
		/// <summary>
		/// GetThresholdPresentationUnits method, per clause 14.4.2.4.6.
		/// </summary>
		/// <returns>OcaPresentationUnit</returns>
		public async Task<(OcaStatus status, OcaPresentationUnit value)> GetThresholdPresentationUnits()
		{
			var response = await this.thresholdPresentationUnitsProp.GetValueAsync().ConfigureAwait(false);
			// The log uses the description of the cached unit value as it stands after the get.
			LogResponse(response, this.ThresholdPresentationUnitsDescription, "GetThresholdPresentationUnits");
			return (response, this.ThresholdPresentationUnits);
		}
		/// <summary>
		/// SetThresholdPresentationUnits method, per clause 14.4.2.4.6.
		/// </summary>
		/// <param name="value">OcaPresentationUnit</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, OcaPresentationUnit value)> SetThresholdPresentationUnits(OcaPresentationUnit value)
		{
			// The presentation unit is sent as a one-byte enum item.
			var response = await this.thresholdPresentationUnitsProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
			LogResponse(response, this.ThresholdPresentationUnitsDescription, "SetThresholdPresentationUnits");
			return (response, this.ThresholdPresentationUnits);
		}


		/// <summary>
		/// OcaDynamics DetectorLaw read-write property, per clause 14.4.2.4.7.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetDetectorLaw() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetDetectorLaw()"/>
		/// <seealso cref="SetDetectorLaw(OcaLevelDetectionLaw)"/>
		public OcaLevelDetectionLaw DetectorLaw => (OcaLevelDetectionLaw)detectorLawProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics DetectorLawDescription read-only property.
		/// </summary>
		public string DetectorLawDescription => ((OcaLevelDetectionLaw)detectorLawProp.CurrentValue.Value).GetDescription();
		/// <summary>
		/// OcaDynamics DetectorLaw PropertyChanged event, per clause 14.4.2.4.7.
		/// </summary>
		public event EventHandler DetectorLawChanged { add { lock (OcaRoot.eventLock) detectorLawProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) detectorLawProp.ValueChanged -= value; } }
		/// <summary>
		/// GetDetectorLaw method, per clause 14.4.2.4.7.
		/// </summary>
		/// <returns>OcaLevelDetectionLaw</returns>
		public async Task<(OcaStatus status, OcaLevelDetectionLaw value)> GetDetectorLaw()
		{
			var response = await this.detectorLawProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.DetectorLawDescription, "GetDetectorLaw");
			return (response, this.DetectorLaw);
		}
		/// <summary>
		/// SetDetectorLaw method, per clause 14.4.2.4.7.
		/// </summary>
		/// <param name="value">OcaLevelDetectionLaw</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, OcaLevelDetectionLaw value)> SetDetectorLaw(OcaLevelDetectionLaw value)
		{
			// The detection law is sent as a one-byte enum item, the same way as the function.
			var response = await this.detectorLawProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
			LogResponse(response, this.DetectorLawDescription, "SetDetectorLaw");
			return (response, this.DetectorLaw);
		}


		/// <summary>
		/// OcaDynamics AttackTime read-write property, per clause 14.4.2.4.8.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetAttackTime() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetAttackTime()"/>
		/// <seealso cref="SetAttackTime(float)"/>
		public float AttackTime => attackTimeProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics AttackTime MinValue read-only property.
		/// </summary>
		public float MinAttackTime => attackTimeProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics AttackTime MaxValue read-only property.
		/// </summary>
		public float MaxAttackTime => attackTimeProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics AttackTime PropertyChanged event, per clause 14.4.2.4.8.
		/// </summary>
		public event EventHandler AttackTimeChanged { add { lock (OcaRoot.eventLock) attackTimeProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) attackTimeProp.ValueChanged -= value; } }
		/// <summary>
		/// GetAttackTime method, per clause 14.4.2.4.8.
		/// </summary>
		/// <returns>OcaTimeInterval</returns>
		public async Task<(OcaStatus status, float value)> GetAttackTime()
		{
			var response = await this.attackTimeProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.attackTimeProp.ToString(), "GetAttackTime");
			return (response, this.AttackTime);
		}
		/// <summary>
		/// SetAttackTime method, per clause 14.4.2.4.8.
		/// </summary>
		/// <param name="value">OcaTimeInterval</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, float value)> SetAttackTime(float value)
		{
			// The time is wrapped in an OcaTimeInterval without a range check. The device decides
			// whether to accept it.
			var response = await this.attackTimeProp.SetValueAsync(new OcaTimeInterval(value)).ConfigureAwait(false);
			LogResponse(response, this.attackTimeProp.ToString(), "SetAttackTime");
			return (response, this.AttackTime);
		}


		/// <summary>
		/// OcaDynamics ReleaseTime read-write property, per clause 14.4.2.4.9.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetReleaseTime() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetReleaseTime()"/>
		/// <seealso cref="SetReleaseTime(float)"/>
		public float ReleaseTime => releaseTimeProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics ReleaseTime MinValue read-only property.
		/// </summary>
		public float MinReleaseTime => releaseTimeProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics ReleaseTime MaxValue read-only property.
		/// </summary>
		public float MaxReleaseTime => releaseTimeProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics ReleaseTime PropertyChanged event, per clause 14.4.2.4.9.
		/// </summary>
		public event EventHandler ReleaseTimeChanged { add { lock (OcaRoot.eventLock) releaseTimeProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) releaseTimeProp.ValueChanged -= value; } }
		/// <summary>
		/// GetReleaseTime method, per clause 14.4.2.4.9.
		/// </summary>
		/// <returns>OcaTimeInterval</returns>
		public async Task<(OcaStatus status, float value)> GetReleaseTime()
		{
			var response = await this.releaseTimeProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.releaseTimeProp.ToString(), "GetReleaseTime");
			return (response, this.ReleaseTime);
		}
		/// <summary>
		/// SetReleaseTime method, per clause 14.4.2.4.9.
		/// </summary>
		/// <param name="value">OcaTimeInterval</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, float value)> SetReleaseTime(float value)
		{
			var response = await this.releaseTimeProp.SetValueAsync(new OcaTimeInterval(value)).ConfigureAwait(false);
			LogResponse(response, this.releaseTimeProp.ToString(), "SetReleaseTime");
			return (response, this.ReleaseTime);
		}


		/// <summary>
		/// OcaDynamics HoldTime read-write property, per clause 14.4.2.4.10.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetHoldTime() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetHoldTime()"/>
		/// <seealso cref="SetHoldTime(float)"/>
		public float HoldTime => holdTimeProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics HoldTime MinValue read-only property.
		/// </summary>
		public float MinHoldTime => holdTimeProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics HoldTime MaxValue read-only property.
		/// </summary>
		public float MaxHoldTime => holdTimeProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics HoldTime PropertyChanged event, per clause 14.4.2.4.10.
		/// </summary>
		public event EventHandler HoldTimeChanged { add { lock (OcaRoot.eventLock) holdTimeProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) holdTimeProp.ValueChanged -= value; } }
		/// <summary>
		/// GetHoldTime method, per clause 14.4.2.4.10.
		/// </summary>
		/// <returns>OcaTimeInterval</returns>
		public async Task<(OcaStatus status, float value)> GetHoldTime()
		{
			var response = await this.holdTimeProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.holdTimeProp.ToString(), "GetHoldTime");
			return (response, this.HoldTime);
		}
		/// <summary>
		/// SetHoldTime method, per clause 14.4.2.4.10.
		/// </summary>
		/// <param name="value">OcaTimeInterval</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, float value)> SetHoldTime(float value)
		{
			var response = await this.holdTimeProp.SetValueAsync(new OcaTimeInterval(value)).ConfigureAwait(false);
			LogResponse(response, this.holdTimeProp.ToString(), "SetHoldTime");
			return (response, this.HoldTime);
		}


		/// <summary>
		/// OcaDynamic DynamicGainCeiling read-write property, per clause 14.4.2.4.11.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetDynamicGainCeiling() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetDynamicGainCeiling()"/>
		/// <seealso cref="SetDynamicGainCeiling(float)"/>
		public float DynamicGainCeiling => dynamicGainCeilingProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics DynamicGainCeiling MinValue read-only property.
		/// </summary>
		public float MinDynamicGainCeiling => dynamicGainCeilingProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics DynamicGainCeiling MaxValue read-only property.
		/// </summary>
		public float MaxDynamicGainCeiling => dynamicGainCeilingProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics DynamicGainCeiling PropertyChanged event, per clause 14.4.2.4.11.
		/// </summary>
		public event EventHandler DynamicGainCeilingChanged { add { lock (OcaRoot.eventLock) dynamicGainCeilingProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) dynamicGainCeilingProp.ValueChanged -= value; } }
		/// <summary>
		/// GetDynamicGainCeiling method, per clause 14.4.2.4.11.
		/// </summary>
		/// <returns>OcaDB</returns>
		public async Task<(OcaStatus status, float value)> GetDynamicGainCeiling()
		{
			var response = await this.dynamicGainCeilingProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.dynamicGainCeilingProp.ToString(), "GetDynamicGainCeiling");
			return (response, this.DynamicGainCeiling);
		}
		/// <summary>
		/// SetDynamicGainCeiling method, per clause 14.4.2.4.11.
		/// </summary>
		/// <param name="value">OcaDB</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, float value)> SetDynamicGainCeiling(float value)
		{
			// The ceiling in dB is sent unclamped on this path.
			var response = await this.dynamicGainCeilingProp.SetValueAsync(new OcaDB(value)).ConfigureAwait(false);
			LogResponse(response, this.dynamicGainCeilingProp.ToString(), "SetDynamicGainCeiling");
			return (response, this.DynamicGainCeiling);
		}


		/// <summary>
		/// OcaDynamic DynamicGainFloor read-write property, per clause 14.4.2.4.12.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetDynamicGainFloor() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetDynamicGainFloor()"/>
		/// <seealso cref="SetDynamicGainFloor(float)"/>
		public float DynamicGainFloor => dynamicGainFloorProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics DynamicGainFloor MinValue read-only property.
		/// </summary>
		public float MinDynamicGainFloor => dynamicGainFloorProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics DynamicGainFloor MaxValue read-only property.
		/// </summary>
		public float MaxDynamicGainFloor => dynamicGainFloorProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics DynamicGainFloor PropertyChanged event, per clause 14.4.2.4.12.
		/// </summary>
		public event EventHandler DynamicGainFloorChanged { add { lock (OcaRoot.eventLock) dynamicGainFloorProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) dynamicGainFloorProp.ValueChanged -= value; } }
		/// <summary>
		/// GetDynamicGainFloor method, per clause 14.4.2.4.12.
		/// </summary>
		/// <returns>OcaDB</returns>
		public async Task<(OcaStatus status, float value)> GetDynamicGainFloor()
		{
			var response = await this.dynamicGainFloorProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.dynamicGainFloorProp.ToString(), "GetDynamicGainFloor");
			return (response, this.DynamicGainFloor);
		}
		/// <summary>
		/// SetDynamicGainFloor method, per clause 14.4.2.4.12.
		/// </summary>
		/// <param name="value">OcaDB</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, float value)> SetDynamicGainFloor(float value)
		{
			// The floor in dB is sent unclamped on this path.
			var response = await this.dynamicGainFloorProp.SetValueAsync(new OcaDB(value)).ConfigureAwait(false);
			LogResponse(response, this.dynamicGainFloorProp.ToString(), "SetDynamicGainFloor");
			return (response, this.DynamicGainFloor);
		}


		/// <summary>
		/// OcaDynamics KneeParameter read-write property, per clause 14.4.2.4.13.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetKneeParameter() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetKneeParameter()"/>
		/// <seealso cref="SetKneeParameter(float)"/>
		public float KneeParameter => kneeParameterProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics KneeParameter MinValue read-only property.
		/// </summary>
		public float MinKneeParameter => kneeParameterProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics KneeParameter MaxValue read-only property.
		/// </summary>
		public float MaxKneeParameter => kneeParameterProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics KneeParameter PropertyChanged event, per clause 14.4.2.4.13.
		/// </summary>
		public event EventHandler KneeParameterChanged { add { lock (OcaRoot.eventLock) kneeParameterProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) kneeParameterProp.ValueChanged -= value; } }
		/// <summary>
		/// GetKneeParameter method, per clause 14.4.2.4.13.
		/// </summary>
		/// <returns>OcaFloat32</returns>
		public async Task<(OcaStatus status, float value)> GetKneeParameter()
		{
			var response = await this.kneeParameterProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.kneeParameterProp.ToString(), "GetKneeParameter");
			return (response, this.KneeParameter);
		}
		/// <summary>
		/// SetKneeParameter method, per clause 14.4.2.4.13.
		/// </summary>
		/// <param name="value">OcaFloat32</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, float value)> SetKneeParameter(float value)
		{
			var response = await this.kneeParameterProp.SetValueAsync(new OcaFloat32(value)).ConfigureAwait(false);
			LogResponse(response, this.kneeParameterProp.ToString(), "SetKneeParameter");
			return (response, this.KneeParameter);
		}


		/// <summary>
		/// OcaDynamics Slope read-write property, per clause 14.4.2.4.14.
		/// </summary>
		/// <remarks>
		/// Remember to call the async form GetSlope() to get the current value from the device.
		/// </remarks>
		/// <seealso cref="GetSlope()"/>
		/// <seealso cref="SetSlope(float)"/>
		public float Slope => slopeProp.CurrentValue.Value;
		/// <summary>
		/// OcaDynamics Slope MinValue read-only property.
		/// </summary>
		public float MinSlope => slopeProp.MinValue.Value;
		/// <summary>
		/// OcaDynamics Slope MaxValue read-only property.
		/// </summary>
		public float MaxSlope => slopeProp.MaxValue.Value;
		/// <summary>
		/// OcaDynamics Slope PropertyChanged event, per clause 14.4.2.4.14.
		/// </summary>
		public event EventHandler SlopeChanged { add { lock (OcaRoot.eventLock) slopeProp.ValueChanged += value; } remove { lock (OcaRoot.eventLock) slopeProp.ValueChanged -= value; } }
		/// <summary>
		/// GetSlope method, per clause 14.4.2.4.14.
		/// </summary>
		/// <returns>OcaFloat32</returns>
		public async Task<(OcaStatus status, float value)> GetSlope()
		{
			var response = await this.slopeProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, this.slopeProp.ToString(), "GetSlope");
			return (response, this.Slope);
		}
		/// <summary>
		/// SetSlope method, per clause 14.4.2.4.14.
		/// </summary>
		/// <param name="value">OcaFloat32</param>
		/// <returns>OcaStatus</returns>
		public async Task<(OcaStatus status, float value)> SetSlope(float value)
		{
			var response = await this.slopeProp.SetValueAsync(new OcaFloat32(value)).ConfigureAwait(false);
			LogResponse(response, this.slopeProp.ToString(), "SetSlope");
			return (response, this.Slope);
		}


        /// <summary>
		/// OcaDynamics SetMultiple method, per clause 14.4.2.4.15.
		/// </summary>
		/// <returns>OcaStatus</returns>
		public async Task<OcaStatus> SetMulitple(OcaParameterMask mask, OcaDynamicsFunction function, OcaDBr threshold, OcaPresentationUnit thresholdPresentationUnits, OcaLevelDetectionLaw detectorLaw, OcaTimeInterval attackTime,
                OcaTimeInterval releaseTime, OcaTimeInterval holdTime, OcaDB dynamicGainCeiling, OcaDB dynamicGainFloor, OcaFloat32 kneeParameter, OcaFloat32 slope)
		{
			// A null mask is rejected first, because every later step reads its bits.
			if (mask == null) throw new ArgumentNullException(nameof(mask));
			// A mask with no bits set would send a command that changes nothing, so it is rejected
			// before anything is built. A mask value below one means every flag is clear.
			if (mask.GetValue() < 1) throw new ArgumentOutOfRangeException(nameof(mask), "Mask must flag at least one parameter to be set.");
			// The count starts at one because the mask itself is always the first parameter. Each
			// flagged value below adds one, so the count must match the number of items in
			// ParameterList.
			var parms = new Ocp1OutboundParameters(1);
			parms.ParameterList.Add(mask);
			// Mask bits map to parameters in a fixed order: 0 function, 1 threshold, 2
			// presentation units, 3 detector law, 4 attack, 5 release, 6 hold, 7 ceiling, 8 floor,
			// 9 knee, 10 slope. Values are appended in that same order, so moving a block changes
			// the wire layout. Arguments whose bit is clear are ignored and may be null.
			if (mask.Pars.Get(0))
			{
				parms.ParameterCount++;
				parms.ParameterList.Add(new OcaEnumItem((byte)function));
			}
			if (mask.Pars.Get(1))
			{
				// A value is required only when its mask bit is set. Nulls for cleared bits are
				// allowed.
				if (threshold == null) throw new ArgumentNullException(nameof(threshold));
				// This clamps the caller's own OcaDBr object in place, so the caller sees the
				// adjusted value after the call. The clamp only runs when the cached range is a
				// real interval. If Max is not above Min (for example, both still zero before the
				// range is read), the value is sent unchanged. Example: with Min -60 and Max 0, a
				// threshold of 5 is sent as 0.
				if (MaxThreshold > MinThreshold) threshold.Value = Math.Min(MaxThreshold, Math.Max(threshold.Value, MinThreshold));
				parms.ParameterCount++;
				parms.ParameterList.Add(threshold);
			}
			if (mask.Pars.Get(2))
			{
				parms.ParameterCount++;
				parms.ParameterList.Add(new OcaEnumItem((byte)thresholdPresentationUnits));
			}
			if (mask.Pars.Get(3))
			{
				parms.ParameterCount++;
				parms.ParameterList.Add(new OcaEnumItem((byte)detectorLaw));
			}
			if (mask.Pars.Get(4))
			{
				if (attackTime == null) throw new ArgumentNullException(nameof(attackTime));
				// Attack time is clamped in place against the cached range, and only when Max
				// exceeds Min. Example: with range 0.001 to 0.5, a request of 2 is sent as 0.5.
				if (MaxAttackTime > MinAttackTime) attackTime.Value = Math.Min(MaxAttackTime, Math.Max(attackTime.Value, MinAttackTime));
				parms.ParameterCount++;
				parms.ParameterList.Add(attackTime);
			}
			if (mask.Pars.Get(5))
			{
				if (releaseTime == null) throw new ArgumentNullException(nameof(releaseTime));
				// Release time uses the same in-place clamp as attack time. The clamp is skipped
				// while the cached Min and Max do not form an interval.
				if (MaxReleaseTime > MinReleaseTime) releaseTime.Value = Math.Min(MaxReleaseTime, Math.Max(releaseTime.Value, MinReleaseTime));
				parms.ParameterCount++;
				parms.ParameterList.Add(releaseTime);
			}
			if (mask.Pars.Get(6))
			{
				if (holdTime == null) throw new ArgumentNullException(nameof(holdTime));
				// Hold time uses the same in-place clamp. The caller's OcaTimeInterval keeps the
				// clamped value afterwards.
				if (MaxHoldTime > MinHoldTime) holdTime.Value = Math.Min(MaxHoldTime, Math.Max(holdTime.Value, MinHoldTime));
				parms.ParameterCount++;
				parms.ParameterList.Add(holdTime);
			}
			if (mask.Pars.Get(7))
			{
				if (dynamicGainCeiling == null) throw new ArgumentNullException(nameof(dynamicGainCeiling));
				// The ceiling is clamped in place against the ceiling's own cached range, not the
				// floor's. Example: with range -20 to 20, a value of 30 is sent as 20.
				if (MaxDynamicGainCeiling > MinDynamicGainCeiling) dynamicGainCeiling.Value = Math.Min(MaxDynamicGainCeiling, Math.Max(dynamicGainCeiling.Value, MinDynamicGainCeiling));
				parms.ParameterCount++;
				parms.ParameterList.Add(dynamicGainCeiling);
			}
			if (mask.Pars.Get(8))
			{
				if (dynamicGainFloor == null) throw new ArgumentNullException(nameof(dynamicGainFloor));
				// The floor is clamped in place against its own cached range, in the same way as
				// the ceiling.
				if (MaxDynamicGainFloor > MinDynamicGainFloor) dynamicGainFloor.Value = Math.Min(MaxDynamicGainFloor, Math.Max(dynamicGainFloor.Value, MinDynamicGainFloor));
				parms.ParameterCount++;
				parms.ParameterList.Add(dynamicGainFloor);
			}
			if (mask.Pars.Get(9))
			{
				if (kneeParameter == null) throw new ArgumentNullException(nameof(kneeParameter));
				// The knee parameter is clamped in place. The clamp is skipped when the cached Min
				// and Max are equal or inverted.
				if (MaxKneeParameter > MinKneeParameter) kneeParameter.Value = Math.Min(MaxKneeParameter, Math.Max(kneeParameter.Value, MinKneeParameter));
				parms.ParameterCount++;
				parms.ParameterList.Add(kneeParameter);
			}
			if (mask.Pars.Get(10))
			{
				if (slope == null) throw new ArgumentNullException(nameof(slope));
				// The slope is clamped in place, the same way as the other ranged values above.
				if (MaxSlope > MinSlope) slope.Value = Math.Min(MaxSlope, Math.Max(slope.Value, MinSlope));
				parms.ParameterCount++;
				parms.ParameterList.Add(slope);
			}

			// The command goes through functionProp only to reach this object on the device. The
			// call carries every flagged value in one message. No local cached value is updated
			// here; the change events and Get calls are what refresh them.
			var response = await this.functionProp.ExecuteCommand(this.setMultipleMethodID, parms).ConfigureAwait(false);
			// No property text is logged, because the command can cover several properties at
			// once.
			LogResponse(response, "", "SetMulitple");
			return response;
		}
		/// <summary>
		/// The method index 27 follows Slope's pair 25 and 26 in the constructor numbering.
		/// </summary>
		private readonly OcaMethodID setMultipleMethodID = new OcaMethodID(DefLevel, 27);

        #endregion

        /// <summary>
        /// OcaDynamics constructors.
        /// </summary>
        public OcaDynamics() : this(null, 0U) { }
		/// <summary>
		/// OcaDynamics constructor.
		/// </summary>
		public OcaDynamics(IOcpGateway gateway) : this(gateway, 0U) { }
		/// <summary>
		/// OcaDynamics constructor.
		/// </summary>
		public OcaDynamics(IOcpGateway gateway, UInt32 ONo) : base(gateway)
		{
			ClassName = nameof(OcaDynamics);
			// OcaRoot object representation per clause 5.3.1.
			ObjectNumber.Value = ONo;

			// OcaDynamics properties, per clause 14.4.2.3.
			this.triggerProp = new OcaPropertySync<OcaBoolean>(this, "Triggered", DefLevel, 1, 1, 0);
			// Each property is built with DefLevel, its property index, and then a pair of
			// numbers. The pairs run in sequence after one another. The Get and Set methods,
			// events and SetMultiple all go through these objects.
			this.dynamicGainProp = new OcaValuePropertySync<OcaDB>(this, "DynamicGain", DefLevel, 2, 2, 2);
			this.functionProp = new OcaPropertySync<OcaEnumItem>(this, "Function", DefLevel, 3, 3, 4);
			this.ratioProp = new OcaValuePropertySync<OcaFloat32>(this, "Ratio", DefLevel, 4, 5, 6);
			this.thresholdProp = new OcaValuePropertySync<OcaDBr, OcaDBz>(this, "Threshold", DefLevel, 5, 7, 8);
			this.thresholdPresentationUnitsProp = new OcaPropertySync<OcaEnumItem>(this, "ThresholdPresentationUnits", DefLevel, 6, 9, 10);
			this.detectorLawProp = new OcaPropertySync<OcaEnumItem>(this, "DetectorLaw", DefLevel, 7, 11, 12);
			this.attackTimeProp = new OcaValuePropertySync<OcaTimeInterval>(this, "AttackTime", DefLevel, 8, 13, 14);
			this.releaseTimeProp = new OcaValuePropertySync<OcaTimeInterval>(this, "ReleaseTime", DefLevel, 9, 15, 16);
			this.holdTimeProp = new OcaValuePropertySync<OcaTimeInterval>(this, "HoldTime", DefLevel, 10, 17, 18);
			// The ceiling takes the pair 21 and 22 and the floor takes 19 and 20, so these two do
			// not follow the property index order. Keep each pair with its own property when
			// editing.
			this.dynamicGainCeilingProp = new OcaValuePropertySync<OcaDB>(this, "DynamicCeiling", DefLevel, 11, 21, 22);
			this.dynamicGainFloorProp = new OcaValuePropertySync<OcaDB>(this, "DynamicFloor", DefLevel, 12, 19, 20);
			this.kneeParameterProp = new OcaValuePropertySync<OcaFloat32>(this, "KneeParameter", DefLevel, 13, 23, 24);
			this.slopeProp = new OcaValuePropertySync<OcaFloat32>(this, "Slope", DefLevel, 14, 25, 26);
		}

		#region Device-Application Boundary
		/// <summary>
		/// Gets the initial property values from the device and updates the local copies in a fire-and-forget fashion.
		/// </summary>
		/// <remarks>Derived classes override GetInitialValue() and call the base implementation first.</remarks>
		protected override void GetInitialValue()
		{
			// The base is called first so that inherited properties are requested before this
			// class's own. Derived classes keep the same pattern.
			base.GetInitialValue();
			GetTriggered().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetDynamicGain().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetFunction().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetRatio().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetThreshold().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetThresholdPresentationUnits().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetDetectorLaw().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetAttackTime().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetReleaseTime().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetHoldTime().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetDynamicGainCeiling().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetDynamicGainFloor().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetKneeParameter().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
			GetSlope().SafeFireAndForget<Exception>((ex) => LogException(ex.ToString()));
		}
        #endregion
        
        /// <summary>
        /// OcaDynamics ClassIdentification per AES70-2018, clause 14.4.2.2.
        /// </summary>
        /// <value>OcaClassIdentification</value>
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.14", 2); 
	}
}
