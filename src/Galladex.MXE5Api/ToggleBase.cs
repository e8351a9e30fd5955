using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    /// <summary>
    /// Base of the two-state controls. When Toggle() makes one of the controls registered under an
    /// interlock group name active, it releases the others; SetTrue() (and so a block's SetState(1))
    /// does not. A toggle inside the debounce window is dropped.
    /// </summary>
    public abstract class ToggleBase : LoggingRoot
    {
        /// <summary>
        /// Interlock group name → its members, shared by every control in the program.
        /// </summary>
        protected static readonly ConcurrentDictionary<string, List<ToggleBase>> interlockGroups =
            new ConcurrentDictionary<string, List<ToggleBase>>();

        private readonly object eventLock = new object();
        private DateTime debounceStart = DateTime.MinValue;

        public string InterlockGroupName { get; set; }

        /// <summary>
        /// When true, the group's active state is false (or unmuted) instead of true (or muted).
        /// </summary>
        public bool InvertInterlock { get; set; }

        /// <summary>
        /// Time in ms after a toggle during which further toggles are dropped.
        /// </summary>
        public int DebounceInterval { get; set; } = 250;

        protected bool IsDebouncing => (DateTime.UtcNow - debounceStart).TotalMilliseconds < DebounceInterval;

        protected void StartDebounce() => debounceStart = DateTime.UtcNow;

        /// <summary>
        /// Joins the named interlock group.
        /// </summary>
        public void RegisterInterlockGroup(string groupName)
        {
            InterlockGroupName = groupName;
            var members = interlockGroups.GetOrAdd(groupName, _ => new List<ToggleBase>());
            lock (members)
            {
                if (!members.Contains(this)) members.Add(this);
            }
        }

        public event EventHandler<SimplUShortEventArgs> StateChanged;

        protected virtual void OnStateChanged(SimplUShortEventArgs e)
        {
            EventHandler<SimplUShortEventArgs> handler;
            lock (eventLock) handler = StateChanged;
            handler?.Marshall(this, e);
        }

        public abstract void SetTrue();

        public abstract void SetFalse();

        public abstract void HandleStateChanged(object sender, EventArgs e);
    }
}
