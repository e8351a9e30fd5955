/*
 * Wraps a device float actuator as a steppable integer value: setting changes are reported as a
 * short and its plain text, and ramper or SetValue values are written back asynchronously, with
 * failures logged.
 */
using Minonia.AES70.OcaCore.ControlClasses;
using System;

namespace Galladex.MXE5Api
{
	public class RamperControl : RamperBase
	{
		public OcaFloat32Actuator Control { get; private set; }

		public RamperControl()
		{
			Control = new OcaFloat32Actuator();
			Control.SettingChanged += HandleValueChanged;
		}	
		
		protected override void HandleValueChanged(object sender, EventArgs e)
		{
			var ctrl = sender as OcaFloat32Actuator;
			if (ctrl == null) return;

			var val = (short)ctrl.Setting;

			// The ramper resyncs only when it is idle, so device echoes do not move an active
			// ramp.
			if (!Ramper.IsEnabled)
				Ramper.CurrentValue = val;

			OnValueChanged(new SimplShortEventArgs(val));
			OnValueReadingChanged(new SimplStringEventArgs(string.Format("{0:0}", val)));
		}

		protected override void HandleRamperTriggered(object sender, Minonia.Utilities.EventArgs<int> e)
		{
			Control.SetSetting(e.Value)
				.SafeFireAndForget(ex => LogException(ex.ToString()));
		}

		public void SetValue(int value)
		{
			Control.SetSetting(value)
				.SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}
}
