using Minonia.Utilities;
using System;
using System.Timers;

namespace Galladex.MXE5Api
{
	/// <summary>
	/// Ramper implementation. 
	/// Manages performing of auto triggers and auto repeats.
	/// </summary>
	public class Ramper : LoggingRoot
	{
        enum RampDirection
		{
			Up,
			Down
		}

		object eventLock = new object();
		Timer rampTimer;

		int delay = 300;
		int interval = 100;
		bool maxLimitReached;
		bool minLimitReached;
		int currentValue;
		RampDirection direction;
		int valueFrom = -80;
		int valueTo = 10;
		int valueStep = 1;

		#region Properties

		public bool AutoRepeat { get; set; } = true;
		/// <summary>
		/// Auto repeat delay. Minimum is 20 ms.
		/// </summary>
		public int AutoRepeatDelay
		{
			get { return delay; }
			set
			{
				if (value < 0)
					value = 0;
				else if (value < 20)
					value = 20;

				delay = value;
			}
		}
		/// <summary>
		/// Auto repeat interval. Minimum is 20 ms.
		/// </summary>
		public int AutoRepeatInterval
		{
			get { return interval; }
			set
			{
				if (value < 0)
					value = 0;
				else if (value < 20)
					value = 20;

				interval = value;
			}
		}
		/// <summary>
		/// Gets or sets the starting value.
		/// </summary>
		public int ValueFrom
		{
			get { return valueFrom; }
			set { valueFrom = value; }
		}
		/// <summary>
		/// Gets or sets the value to limit.
		/// </summary>
		public int ValueTo
		{
			get { return valueTo; }
			set { valueTo = value; }
		}
		/// <summary>
		/// Gets or sets the value to ramp with each trigger
		/// </summary>
		public int ValueStep
		{
			get { return valueStep; }
			set {
				if (value < 1)
					value = 1;
				valueStep = value;
			}
		}
		/// <summary>
		/// Gets the Current value.
		/// </summary>
		/// <value>The current value.</value>
		public int CurrentValue
		{
			get { return currentValue; }
            set
            {
                currentValue = value;

                // The limit flags are only set while a ramp in that direction runs, so a manual
                // set at a limit doesn't block a later ramp.
                if (currentValue <= ValueFrom && IsRampingDown)
                    minLimitReached = true;
                else
                    minLimitReached = false;

                if (currentValue >= ValueTo && IsRampingUp)
                    maxLimitReached = true;
                else
                    maxLimitReached = false;
            }
        }

        public bool IsEnabled
        {
            get { return rampTimer != null && rampTimer.Enabled; }
        }

		bool IsRampingUp
		{
			get { return IsEnabled && direction == RampDirection.Up; }
		}

		bool IsRampingDown
		{
			get { return IsEnabled && direction == RampDirection.Down; }
		}
		#endregion

		#region Events

		/// <summary>
		/// Occurs when triggered.
		/// Only triggered on value changes.
		/// </summary>
		public event EventHandler<EventArgs<int>> Triggered;

		protected virtual void OnTriggered()
		{
			if (Triggered == null) return;
			var args = new EventArgs<int>(CurrentValue);
			EventHandler<EventArgs<int>> handler = null;
			lock (eventLock)
			{
				handler = Triggered;
			}
			if (handler != null) EventMarshaller.Marshall(handler, this, args);
		}

		#endregion

		/// <summary>
		/// Executes increment of the ramp value.
		/// </summary>
		public void Increase()
		{
			// At or above the upper limit a press neither starts the timer nor steps.
			if (!(CurrentValue < ValueTo)) return;

			direction = RampDirection.Up;
			if (AutoRepeat)
				StartRamping();
			// The first step is sent at once; the timer only adds repeats after the delay.
			IncreaseInternal();
		}

        private void IncreaseInternal()
        {
            if (maxLimitReached) return;

            CurrentValue += ValueStep;
            // The last step is clamped: from 8 with step 5 and limit 10 it lands on 10, not 13.
            if (CurrentValue > ValueTo)
                CurrentValue = ValueTo;

            OnTriggered();
        }

		/// <summary>
		/// Executes decrement of the ramp value.
		/// </summary>
		public void Decrease()
		{
			if (!(CurrentValue > ValueFrom)) return;

			direction = RampDirection.Down;
			if (AutoRepeat)
				StartRamping();
			DecreaseInternal();
        }
        
        private void DecreaseInternal()
        {
            if (minLimitReached) return;

            CurrentValue -= ValueStep;
            if (CurrentValue < ValueFrom)
                CurrentValue = ValueFrom;

            OnTriggered();
        }

		void StartRamping()
		{
			// With both times zero no timer is made and a press moves one step only.
			if (AutoRepeatDelay == 0 && AutoRepeatInterval == 0)
				return;

			if (rampTimer == null)
			{
				rampTimer = new Timer();
				rampTimer.Elapsed += HandleElapsed;
			}
			else if (rampTimer.Enabled)
				return;

            // The first tick waits the delay, or the interval if the delay is zero.
            if (AutoRepeatDelay > 0)
				rampTimer.Interval = AutoRepeatDelay;
			else
				rampTimer.Interval = AutoRepeatInterval;

            if(rampTimer.Interval > 0)
                rampTimer.Start();
		}

		void HandleElapsed(object sender, ElapsedEventArgs e)
		{
			// After the first tick the timer switches from the delay to the repeat interval; an
			// interval of zero (one repeat only) is not a valid timer interval and is not set.
			if (rampTimer.Interval != AutoRepeatInterval && AutoRepeatInterval > 0)
				rampTimer.Interval = AutoRepeatInterval;

            if (direction == RampDirection.Up)
                IncreaseInternal();
            else
                DecreaseInternal();

			// The timer stops at either limit, or after one repeat when the interval is zero.
			if (maxLimitReached || minLimitReached || AutoRepeatInterval == 0)
				Stop();
		}

		/// <summary>
		/// Stops continuous ramp change. If not ramping does nothing.
		/// </summary>
		public void Stop()
		{
			rampTimer?.Stop();
		}

		/// <summary>
		/// When the object is no longer needed, closes the RampTimer
		/// </summary>
		public void Close()
		{
			// After Close the timer is disposed but not cleared, so later ramping must not be
			// attempted.
			rampTimer?.Dispose();
		}
	}
}
