using System;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    /// <summary>
    /// Base of the controls that a level can be ramped on: each ramp step of the Ramper is sent to
    /// the device by HandleRamperTriggered, and the device's value comes back through
    /// HandleValueChanged as ValueChanged and ValueReadingChanged.
    /// </summary>
    public abstract class RamperBase : LoggingRoot
    {
        private readonly object eventLock = new object();

        public Ramper Ramper { get; }

        protected RamperBase()
        {
            Ramper = new Ramper();
            Ramper.Triggered += HandleRamperTriggered;
        }

        public event EventHandler<SimplShortEventArgs> ValueChanged;
        public event EventHandler<SimplStringEventArgs> ValueReadingChanged;

        protected virtual void OnValueChanged(SimplShortEventArgs e)
        {
            EventHandler<SimplShortEventArgs> handler;
            lock (eventLock) handler = ValueChanged;
            handler?.Marshall(this, e);
        }

        protected virtual void OnValueReadingChanged(SimplStringEventArgs e)
        {
            EventHandler<SimplStringEventArgs> handler;
            lock (eventLock) handler = ValueReadingChanged;
            handler?.Marshall(this, e);
        }

        protected abstract void HandleValueChanged(object sender, EventArgs e);

        protected abstract void HandleRamperTriggered(object sender, EventArgs<int> e);

        public void Increase() => Ramper.Increase();

        public void Decrease() => Ramper.Decrease();

        public void Stop() => Ramper.Stop();
    }
}
