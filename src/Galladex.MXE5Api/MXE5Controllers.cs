using Minonia.AES70.OcaCore.ControlClasses;
using System.Collections.Concurrent;
using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    /// <summary>
    /// A collection of MXE5FlexibleApi instances, ensuring that only one instance corresponds to a given controller ID.
    /// </summary>
    public static class MXE5Controllers
    {
        /// <summary>
        /// Sends the module's log to the Crestron console. Every block's Initialize and the
        /// controller's pass through here, so a warning is printed whichever starts first.
        /// </summary>
        static MXE5Controllers()
        {
            LoggingRoot.RegisterLogger(CrestronLogger.GetLogger());
        }

        /// <summary>
        /// Retrieves the list of all active MXE5FlexibleApi instances.
        /// </summary>
        public static ConcurrentDictionary<ushort, MXE5FlexibleApi> Instance => controllers;

        /// <summary>
        /// Adds a new MXE5FlexibleApi instance to the collection.
        /// </summary>
        /// <param name="id">The unique ID associated with the controller.</param>
        /// <param name="controller">The instance of MXE5FlexibleApi.</param>
        public static void AddController(ushort id, MXE5FlexibleApi controller)
        {
            controllers.TryAdd(id, controller);
        }

        /// <summary>
        /// Removes an MXE5FlexibleApi instance from the collection.
        /// </summary>
        /// <param name="id">The unique ID associated with the controller to be removed.</param>
        public static void RemoveController(ushort id)
        {
            // Removing an ID that is not present does nothing and raises no error.
            controllers.TryRemove(id, out _);
        }

        /// <summary>
        /// Retrieves the MXE5FlexibleApi instance with the specified ID.
        /// </summary>
        /// <param name="id">The unique ID of the controller to retrieve.</param>
        /// <returns>The MXE5FlexibleApi instance, or null if not found.</returns>
        public static MXE5FlexibleApi GetController(ushort id)
        {
            // Returns null when the ID is not present.
            controllers.TryGetValue(id, out MXE5FlexibleApi controller);
            return controller;
        }

        /// <summary>
        /// Only empties the collection; the removed instances are not stopped or disposed here.
        /// </summary>
        public static void Clear()
        {
            controllers.Clear();
        }

        // The concurrent dictionary for storing instances of MXE5FlexibleApi based on their ID.
        private static ConcurrentDictionary<ushort, MXE5FlexibleApi> controllers = new ConcurrentDictionary<ushort, MXE5FlexibleApi>();
    }
}
