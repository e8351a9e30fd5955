/*
 * Wraps a device gain control as a steppable level: gain changes are reported as a short and an "N
 * dB" string, while ramper values and SetGain values are sent back to the device, with failures
 * logged.
 */
using Minonia.AES70.OcaCore.ControlClasses;
using System;

namespace Galladex.MXE5Api
{
	public class GainControl : RamperBase
	{
		public OcaGain Control { get; private set; }
		
		public GainControl()
		{
			Control = new OcaGain();
			Control.GainChanged += HandleValueChanged;
		}

        protected override void HandleValueChanged(object sender, EventArgs e)
		{
			var ctrl = sender as OcaGain;
			if (ctrl == null) return;

			var val = (short)ctrl.Gain;

			// While a ramp is running, device echoes must not reset the ramper's position; when it
			// is idle, the ramper resyncs to the device gain.
			if (!Ramper.IsEnabled)
				Ramper.CurrentValue = val;

			OnValueChanged(new SimplShortEventArgs(val));
			OnValueReadingChanged(new SimplStringEventArgs(string.Format("{0:0} dB", val)));
		}

        protected override void HandleRamperTriggered(object sender, Minonia.Utilities.EventArgs<int> e)
		{
           Control.SetGain(e.Value)
			   .SafeFireAndForget(ex => LogException(ex.ToString()));			
		}

		public void SetGain(int value)
		{
            Control.SetGain(value)
			       .SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}
}
