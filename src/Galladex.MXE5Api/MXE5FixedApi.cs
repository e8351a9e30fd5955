/*
 * Extends the flexible API with fixed-size arrays of control wrappers for analog inputs, Dante
 * pilot detection, DSP input and output channels and a zone mixer. BuildDeviceTree first runs the
 * base registration. It then walks every array and, for each populated slot, sets the wrapper's
 * Control gateway and a role path built from the slot's indices, and adds that control to
 * deviceTree under the same path. Slots left null are skipped, so only assigned controls become
 * reachable by role.
 */
using Minonia.AES70.OcaCore;
using Minonia.AES70.OcaCore.ControlClasses;
using System;
using System.Collections.Concurrent;
using Minonia.Transport;

namespace Galladex.MXE5Api
{
    /// <summary>
    /// A class that focuses on the device tree management for the <see cref="MXE5FixedApi"/>,
    /// extending the functionality to handle specific configurations of audio fixed parameters such as analog gains,
    /// phantom power, DSP levels, and zone mixer settings.
    /// </summary>
    public class MXE5FixedApi : MXE5FlexibleApi
    {
        /// <summary>
        /// Twelve analog input gains, where index i becomes channel i in fixed/gain_input. A
        /// non-null entry here also registers the phantom, pilot bypass and pilot detection entries
        /// at the same index.
        /// </summary>
        internal GainControl[] AnalogGain { get; } = new GainControl[12];

        /// <summary>
        /// Registered only together with AnalogGain at the same index, without a null check of its
        /// own, so it must be set whenever that gain is set.
        /// </summary>
        internal ToggleControl[] AnalogPhantom { get; } = new ToggleControl[12];
        internal ToggleControl[] AnalogPilotBypass { get; } = new ToggleControl[12];
        internal BooleanSensorControl[] AnalogPilotDetection { get; } = new BooleanSensorControl[12];
        /// <summary>
        /// Slot k is registered as pilot channel k + 16, so slot 0 becomes channel 16 and slot 23
        /// becomes channel 39.
        /// </summary>
        internal ToggleControl[] DantePilotBypass { get; } = new ToggleControl[24];
        /// <summary>
        /// Read only when the DantePilotBypass slot at the same index is non-null, and then used
        /// without its own check.
        /// </summary>
        internal BooleanSensorControl[] DantePilotDetection { get; } = new BooleanSensorControl[24];

        /// <summary>
        /// A non-null trim at index i also registers DspInputMute[i] and DspInputPolarity[i], which
        /// are not checked on their own.
        /// </summary>
        internal GainControl[] DspInputTrim { get; } = new GainControl[24];
        internal MuteControl[] DspInputMute { get; } = new MuteControl[24];
        internal ToggleControl[] DspInputPolarity { get; } = new ToggleControl[24];

        /// <summary>
        /// Gates the registration of DspOutputMute and DspOutputPolarity at the same index, as
        /// DspInputTrim does for the input side.
        /// </summary>
        internal GainControl[] DspOutputLevel { get; } = new GainControl[24];
        internal MuteControl[] DspOutputMute { get; } = new MuteControl[24];
        internal ToggleControl[] DspOutputPolarity { get; } = new ToggleControl[24];

        /// <summary>
        /// Master level and mute are each checked on their own, so a zone may register either one
        /// without the other.
        /// </summary>
        internal GainControl[] ZoneMixerMasterLevel { get; } = new GainControl[24];
        internal MuteControl[] ZoneMixerMasterMute { get; } = new MuteControl[24];

        /// <summary>
        /// Indexed [zone, bus] with 24 zones of 8 buses. Left arrays register under mono_or_left
        /// and Right arrays under right, and each of the four is checked separately.
        /// </summary>
        internal GainControl[,] ZoneMixerBusLevelLeft = new GainControl[24, 8];
        internal GainControl[,] ZoneMixerBusLevelRight = new GainControl[24, 8];
        internal MuteControl[,] ZoneMixerBusMuteLeft = new MuteControl[24, 8];
        internal MuteControl[,] ZoneMixerBusMuteRight = new MuteControl[24, 8];

        /// <summary>
        /// Indexed [zone, input] with 26 inputs per zone. Level, mute and pan are checked
        /// independently, and pan registers under the pan_balance role.
        /// </summary>
        internal GainControl[,] ZoneMixerInputLevel { get;} = new GainControl[24,26];
        internal MuteControl[,] ZoneMixerInputMute { get; } = new MuteControl[24, 26];
        internal PanControl[,] ZoneMixerInputPan { get; } = new PanControl[24, 26];

        /// <summary>
        /// Builds the device tree for the <see cref="MXE5FixedApi"/> instance by registering OCA objects and their roles
        /// within the device tree. It extends the functionality of the base class by adding configuration for
        /// analog gains, phantom power, DSP levels, and zone mixer settings.
        /// </summary>
        protected override void BuildDeviceTree()
        {
            // The base class registers its entries first, and this override only adds the paths
            // for the fixed controls on top of them.
            base.BuildDeviceTree();

            // One variable is reused for every registration, and each value is formatted just
            // before the control that uses it.
            string rolePath = "";

            // Analog input gain and phantom power configuration
            for (int i = 0; i < 12; i++) 
            {
                // Only the gain is tested. The three following controls at this index are
                // dereferenced directly, so they must be non-null whenever the gain is.
                if (AnalogGain[i] != null)
                {
                    rolePath = string.Format("fixed/gain_input/{0}", i);
                    // Gateway and Role are set before Add, so the stored control already holds its
                    // connection and its own path.
                    AnalogGain[i].Control.Gateway = gateway;
                    AnalogGain[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, AnalogGain[i].Control);
                    rolePath = string.Format("fixed/phantom_power_input/{0}", i);
                    AnalogPhantom[i].Control.Gateway = gateway;
                    AnalogPhantom[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, AnalogPhantom[i].Control);
                    // Analog pilot detection shares the input_pilot_detection path with the Dante
                    // entries and uses channels 0 to 11, while Dante uses 16 to 39.
                    rolePath = string.Format("dsp/overlay/input_pilot_detection/channel/{0}/bypass", i);
                    AnalogPilotBypass[i].Control.Gateway = gateway;
                    AnalogPilotBypass[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, AnalogPilotBypass[i].Control);
                    rolePath = string.Format("dsp/overlay/input_pilot_detection/channel/{0}/threshold_indication", i);
                    AnalogPilotDetection[i].Control.Gateway = gateway;
                    AnalogPilotDetection[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, AnalogPilotDetection[i].Control);
                }
            }
            // The loop counts role channel numbers, not array slots. For i = 20 it reads slot 4
            // and registers dsp/overlay/input_pilot_detection/channel/20/bypass.
            for (int i = 16; i < 40; i++)
            {
                // Only the bypass slot is tested before DantePilotDetection at the same slot is
                // used.
                if (DantePilotBypass[i - 16] != null)
                {
                    rolePath = string.Format("dsp/overlay/input_pilot_detection/channel/{0}/bypass", i);
                    DantePilotBypass[i - 16].Control.Gateway = gateway;
                    DantePilotBypass[i - 16].Control.Role = rolePath;
                    deviceTree.Add(rolePath, DantePilotBypass[i - 16].Control);
                    rolePath = string.Format("dsp/overlay/input_pilot_detection/channel/{0}/threshold_indication", i);
                    DantePilotDetection[i - 16].Control.Gateway = gateway;
                    DantePilotDetection[i - 16].Control.Role = rolePath;
                    deviceTree.Add(rolePath, DantePilotDetection[i - 16].Control);
                }
            }

            // DSP level, mute, and polarity configuration for 24 channels
            for (int i = 0; i < 24; i++)
            {
                // Trim gates the whole channel, so a channel with a mute but no trim is not
                // registered.
                if (DspInputTrim[i] != null)
                {
                    rolePath = string.Format("dsp/overlay/input_level/channel/{0}/level", i);
                    DspInputTrim[i].Control.Gateway = gateway;
                    DspInputTrim[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, DspInputTrim[i].Control);
                    rolePath = string.Format("dsp/overlay/input_level/channel/{0}/mute", i);
                    DspInputMute[i].Control.Gateway = gateway;
                    DspInputMute[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, DspInputMute[i].Control);
                    rolePath = string.Format("dsp/overlay/input_level/channel/{0}/polarity", i);
                    DspInputPolarity[i].Control.Gateway = gateway;
                    DspInputPolarity[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, DspInputPolarity[i].Control);
                }
            }
            for (int i = 0; i < 24; i++)
            {
                // The output side follows the input pattern: level gates the mute and polarity at
                // the same index.
                if (DspOutputLevel[i] != null)
                {
                    rolePath = string.Format("dsp/overlay/output_level/channel/{0}/level", i);
                    DspOutputLevel[i].Control.Gateway = gateway;
                    DspOutputLevel[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, DspOutputLevel[i].Control);
                    rolePath = string.Format("dsp/overlay/output_level/channel/{0}/mute", i);
                    DspOutputMute[i].Control.Gateway = gateway;
                    DspOutputMute[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, DspOutputMute[i].Control);
                    rolePath = string.Format("dsp/overlay/output_level/channel/{0}/polarity", i);
                    DspOutputPolarity[i].Control.Gateway = gateway;
                    DspOutputPolarity[i].Control.Role = rolePath;
                    deviceTree.Add(rolePath, DspOutputPolarity[i].Control);
                }
            }

            // Each zone can register up to 2 master controls, 8 × 4 = 32 bus controls and 26 × 3 =
            // 78 input controls, which is 112 paths per zone.
            for (int z = 0; z < 24; z++)
            {               
                if (ZoneMixerMasterLevel[z] != null)
                {
                    rolePath = string.Format("dsp/overlay/zone_mixer/zone/{0}/level", z);
                    ZoneMixerMasterLevel[z].Control.Gateway = gateway;
                    ZoneMixerMasterLevel[z].Control.Role = rolePath;
                    deviceTree.Add(rolePath, ZoneMixerMasterLevel[z].Control);
                }
                if (ZoneMixerMasterMute[z] != null)
                {
                    rolePath = string.Format("dsp/overlay/zone_mixer/zone/{0}/mute", z);
                    ZoneMixerMasterMute[z].Control.Gateway = gateway;
                    ZoneMixerMasterMute[z].Control.Role = rolePath;
                    deviceTree.Add(rolePath, ZoneMixerMasterMute[z].Control);
                }

                for (int b = 0; b < 8; b++)
                {
                    if (ZoneMixerBusLevelLeft[z, b] != null)
                    {
                        // For example, z = 3 and b = 5 produce
                        // dsp/overlay/zone_mixer/zone/3/bus/5/mono_or_left/level.
                        rolePath = string.Format("dsp/overlay/zone_mixer/zone/{0}/bus/{1}/mono_or_left/level", z, b);
                        ZoneMixerBusLevelLeft[z, b].Control.Gateway = gateway;
                        ZoneMixerBusLevelLeft[z, b].Control.Role = rolePath;
                        deviceTree.Add(rolePath, ZoneMixerBusLevelLeft[z, b].Control);
                    }
                    if (ZoneMixerBusMuteLeft[z, b] != null)
                    {
                        rolePath = string.Format("dsp/overlay/zone_mixer/zone/{0}/bus/{1}/mono_or_left/mute", z, b);
                        ZoneMixerBusMuteLeft[z, b].Control.Gateway = gateway;
                        ZoneMixerBusMuteLeft[z, b].Control.Role = rolePath;
                        deviceTree.Add(rolePath, ZoneMixerBusMuteLeft[z, b].Control);
                    }
                    if (ZoneMixerBusLevelRight[z, b] != null)
                    {
                        // The right side uses the same zone and bus numbers under a right segment,
                        // so [3, 5] yields .../zone/3/bus/5/right/level.
                        rolePath = string.Format("dsp/overlay/zone_mixer/zone/{0}/bus/{1}/right/level", z, b);
                        ZoneMixerBusLevelRight[z, b].Control.Gateway = gateway;
                        ZoneMixerBusLevelRight[z, b].Control.Role = rolePath;
                        deviceTree.Add(rolePath, ZoneMixerBusLevelRight[z, b].Control);
                    }
                    if (ZoneMixerBusMuteRight[z, b] != null)
                    {
                        rolePath = string.Format("dsp/overlay/zone_mixer/zone/{0}/bus/{1}/right/mute", z, b);
                        ZoneMixerBusMuteRight[z, b].Control.Gateway = gateway;
                        ZoneMixerBusMuteRight[z, b].Control.Role = rolePath;
                        deviceTree.Add(rolePath, ZoneMixerBusMuteRight[z, b].Control);
                    }
                }
                // Inputs run 0 to 25 within each zone, independent of the input channel numbers
                // used above.
                for (int i = 0; i < 26; i++)
                {
                    if(ZoneMixerInputLevel[z, i] != null)
                    {
                        rolePath = String.Format("dsp/overlay/zone_mixer/zone/{0}/input/{1}/level", z, i);
                        ZoneMixerInputLevel[z, i].Control.Gateway = gateway;
                        ZoneMixerInputLevel[z, i].Control.Role = rolePath;
                        deviceTree.Add(rolePath, ZoneMixerInputLevel[z, i].Control);
                    }
                    if (ZoneMixerInputMute[z,i] != null)
                    {
                        rolePath = String.Format("dsp/overlay/zone_mixer/zone/{0}/input/{1}/mute", z, i);
                        ZoneMixerInputMute[z, i].Control.Gateway = gateway;
                        ZoneMixerInputMute[z, i].Control.Role = rolePath;
                        deviceTree.Add(rolePath, ZoneMixerInputMute[z, i].Control);
                    }
                    if (ZoneMixerInputPan[z,i] != null)
                    {
                        // For example, ZoneMixerInputPan[2, 25] registers as
                        // dsp/overlay/zone_mixer/zone/2/input/25/pan_balance.
                        rolePath = String.Format("dsp/overlay/zone_mixer/zone/{0}/input/{1}/pan_balance", z, i);
                        ZoneMixerInputPan[z, i].Control.Gateway = gateway;
                        ZoneMixerInputPan[z, i].Control.Role = rolePath;
                        deviceTree.Add(rolePath, ZoneMixerInputPan[z, i].Control);
                    }
                }
            }
        }
    }
}
