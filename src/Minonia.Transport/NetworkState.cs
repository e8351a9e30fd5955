/*
 * Lists the states a network can be in, each tagged through a Description attribute with text for
 * display.
 */
using System.ComponentModel;


namespace Minonia.Transport
{
    public enum NetworkState
    {
        [Description("Closed")] 
        Closed,
        [Description("Down")] 
        NetworkDown,
        [Description("Primary down")] 
        PrimaryDown,
        [Description("Secondary down")] 
        SecondaryDown,
        [Description("Up")] 
        NetworkUP
    }
}
