/*
 * Carries a NetworkState value to event handlers; the value is fixed at construction and exposed
 * read-only.
 */
using System;

namespace Minonia.Transport
{
    [Serializable]
    public class NetworkStateChangedEventArgs : EventArgs
    {
        private NetworkState networkState;

        public NetworkState NetworkState
        {
            get { return networkState; }
        }

        public NetworkStateChangedEventArgs(NetworkState state)
        {
            networkState = state;
        }
    }
}
