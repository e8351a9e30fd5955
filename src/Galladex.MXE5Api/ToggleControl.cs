/*
 * Drives a device boolean setting as a debounced toggle with optional interlock groups; each
 * setting change is reported as 0 or 1, inverted when InvertInterlock is set.
 */
using Minonia.AES70.OcaCore.ControlClasses;
using System;

namespace Galladex.MXE5Api
{
	public class ToggleControl : ToggleBase
	{
		public OcaBooleanActuator Control { get; private set; }
		
		public ToggleControl()
		{
			Control = new OcaBooleanActuator();
			Control.SettingChanged += HandleStateChanged;
		}

		public void Toggle()
		{
			if (IsDebouncing) return;
			StartDebounce();

			// The interlock runs only when the toggle moves the setting away from InvertInterlock:
			// normally, switching on sets the other group members off, and when inverted,
			// switching off sets them on.
			if (Control.Setting == InvertInterlock &&
			    !string.IsNullOrEmpty(InterlockGroupName) &&
			    interlockGroups.ContainsKey(InterlockGroupName))
			{
				foreach (ToggleBase item in interlockGroups[InterlockGroupName])
				{

                    if (InvertInterlock && item != this)
                        item.SetTrue();
                    else if (!InvertInterlock && item != this)
                        item.SetFalse();
				}
			}

			Control.SetSetting(!Control.Setting)
				.SafeFireAndForget(ex => LogException(ex.ToString()));
		}

		public override void SetTrue()
		{
			// No request is sent when the setting already matches, and no debounce applies here.
			if (Control.Setting == true) return;

			Control.SetSetting(true)
				.SafeFireAndForget(ex => LogException(ex.ToString()));
		}

		public override void SetFalse()
		{
			if (Control.Setting == false) return;

			Control.SetSetting(false)
				.SafeFireAndForget(ex => LogException(ex.ToString()));
		}

        public override void HandleStateChanged(object sender, EventArgs e)
		{
			int value = 0;
			if (InvertInterlock)
				value = Control.Setting == true ? 0 : 1;
			else
				value = Control.Setting == true ? 1 : 0;

			OnStateChanged(new SimplUShortEventArgs((ushort)value));
		}	
	}
}
