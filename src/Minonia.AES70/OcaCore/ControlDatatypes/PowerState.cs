/*
 * Names power states, each with a Description attribute holding its display text; None is 0.
 */
using System.ComponentModel;

namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    public enum PowerState
    {
        [Description("None")]
        None,
        [Description("Working")]
        Working,
        [Description("Standby")]
        Standby,
        [Description("Off")]
        Off
    }
}
