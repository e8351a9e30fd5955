/*
 * Wraps a device pan/balance control on a -100 (left) to 100 (right) scale: device positions are
 * scaled up and reported as a short and a "C", "N L" or "N R" string, and ramper or SetPosition
 * values are divided by 100 before being sent.
 */
using System;
using Minonia.AES70.OcaCore.ControlClasses;

namespace Galladex.MXE5Api
{
    public class PanControl : RamperBase
    {
		public OcaPanBalance Control { get; private set; }

		public PanControl()
		{
			Control = new OcaPanBalance();
			Control.PositionChanged += HandleValueChanged;

			// Set initial value limits
			Ramper.ValueFrom = -100;
			Ramper.ValueTo = 100;
			Ramper.ValueStep = 1;
		}

        protected override void HandleValueChanged(object sender, EventArgs e)
        {
			var ctrl = sender as OcaPanBalance;
			if (ctrl == null) return;

			// The device position runs -1 to 1 and is scaled to -100..100 and rounded to the nearest
			// step; 0.25 becomes 25, shown as "25 R".
			var value = ctrl.Position * 100;
			var val = (short)Math.Round(value);

			if (!Ramper.IsEnabled)
				Ramper.CurrentValue = val;

			OnValueChanged(new SimplShortEventArgs(val));
			if (val == 0)
			{
				OnValueReadingChanged(new SimplStringEventArgs("C"));
			}
			else if (val > 0)
			{
				OnValueReadingChanged(new SimplStringEventArgs(string.Format("{0:0} R", val)));
			}
			else if (val < 0)
			{
				// Left positions are shown unsigned, so -30 reads "30 L"; the numeric event above
				// already carried the sign.
				val *= -1;
				OnValueReadingChanged(new SimplStringEventArgs(string.Format("{0:0} L", val)));
			}
		}
		protected override void HandleRamperTriggered(object sender, Minonia.Utilities.EventArgs<int> e)
		{
			var value = e.Value / 100f;
            Control.SetPosition(value)
			       .SafeFireAndForget(ex => LogException(ex.ToString()));
		}

		public void SetPosition(int position)
        {
			var val = position / 100f;
            Control.SetPosition(val)
			          .SafeFireAndForget(ex => LogException(ex.ToString()));
        }
	}
}
