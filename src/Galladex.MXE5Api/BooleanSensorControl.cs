/*
 * Turns each ReadingChanged of the OcaBooleanSensor it creates into a StateChanged event,
 * re-reading Reading at that moment: true gives 1, false 0.
 */
using System;
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    /// <summary>
    /// Wraps a boolean sensor: StateChanged carries 1 while the reading is true, else 0.
    /// </summary>
    public class BooleanSensorControl
    {
        private readonly object eventLock = new object();

        public OcaBooleanSensor Control { get; private set; }

        public BooleanSensorControl()
        {
            Control = new OcaBooleanSensor();
            Control.ReadingChanged += HandleReadingChanged;
        }

        public event EventHandler<SimplUShortEventArgs> StateChanged;

        private void HandleReadingChanged(object sender, EventArgs e)
        {
            EventHandler<SimplUShortEventArgs> handler;
            // Reads the delegate into a local under the lock so the null check and the call use
            // the same snapshot.
            lock (eventLock) handler = StateChanged;
            handler?.Marshall(this, new SimplUShortEventArgs((ushort)(Control.Reading ? 1 : 0)));
        }
    }
}
