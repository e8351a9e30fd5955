/*
 * Drives a device mute as a toggle. Toggle and SetMute are debounced, while SetTrue and SetFalse
 * send a request only when the mute state differs. Each state change is reported as 0 or 1,
 * flipped when InvertInterlock is set. The device state changes asynchronously, so reports come
 * from the StateChanged event rather than from the calls.
 */
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.OcaCore.ControlDatatypes;
using System;

namespace Galladex.MXE5Api
{
    public class MuteControl : ToggleBase
    {
        public OcaMute Control { get; private set; }

		public MuteControl()
		{
			Control = new OcaMute();
			Control.StateChanged += HandleStateChanged;
		}		

		public void Toggle()
		{
			if (IsDebouncing) return;

			StartDebounce();

            // This is the state from which toggling triggers the interlock: unmuted normally, so
            // muting this one unmutes every other group member; muted when inverted, so unmuting
            // this one mutes the others.
            var mute = InvertInterlock ? OcaMuteState.Muted : OcaMuteState.Unmuted;

			if (Control.State == mute &&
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
			
			var val = Control.State == OcaMuteState.Muted ? OcaMuteState.Unmuted : OcaMuteState.Muted;
			Control.SetState(val).SafeFireAndForget(ex => LogException(ex.ToString()));
		}

		public void SetMute(ushort value)
		{
			// Shares the debounce with Toggle; 0 unmutes and any other value mutes.
			if (IsDebouncing) return;
			StartDebounce();

			if (value == 0)
				SetFalse();
			else
				SetTrue();
		}

		public override void SetTrue()
		{
			if (Control.State == OcaMuteState.Muted) return;

			Control.SetState(OcaMuteState.Muted)
				.SafeFireAndForget(ex => LogException(ex.ToString()));
		}

		public override void SetFalse()
		{
			if (Control.State == OcaMuteState.Unmuted) return;

			Control.SetState(OcaMuteState.Unmuted)
				.SafeFireAndForget(ex => LogException(ex.ToString()));
		}

        public override void HandleStateChanged(object sender, EventArgs e)
		{
			int value = 0;
			if (InvertInterlock)
				value = Control.State == OcaMuteState.Muted ? 0 : 1;
			else
				value = Control.State == OcaMuteState.Muted ? 1 : 0;

			OnStateChanged(new SimplUShortEventArgs((ushort)value));
		}
	}
}
