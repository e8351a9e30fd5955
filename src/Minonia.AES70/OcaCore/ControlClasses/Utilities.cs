using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    internal static class Utilities
    {
        /// <summary>
        /// Key within one class; with 16-bit parts the result stays below 2^32 and cannot collide.
        /// </summary>
        public static int GetPropertyKey(this OcaPropertyID propertyId)
        {
            // The shift is done in int, so a definition level of 0x8000 or more turns the key
            // negative, though it remains unique.
            return (propertyId.DefLevel.Value << 16) + propertyId.PropertyIndex.Value;
        }

        /// <summary>
        /// Key across objects: object number in the high 32 bits, e.g. object 10, level 5, index 1
        /// gives 0xA_0005_0001.
        /// </summary>
        public static ulong GetPropertyKey(OcaONo oNo, OcaPropertyID propertyId)
        {
            // Casting to uint before shifting keeps a high definition level from turning negative
            // before it is added into the ulong.
            return ((ulong)oNo.Value << 32) + ((uint)propertyId.DefLevel.Value << 16) + propertyId.PropertyIndex.Value;
        }

        /// <summary>
        /// Generates a dictionary key for a method within a class of objects
        /// </summary>
        /// <param name="methodId">methodID of the method</param>
        /// <returns>Unique key for this method within this class</returns>
        public static int GetMethodKey(this OcaMethodID methodId)
        {
            return (methodId.DefLevel.Value << 16) + methodId.MethodIndex.Value;
        }

        /// <summary>
        /// Generates a dictionary key for a method within a specific object instance on possibly different device
        /// </summary>
        /// <param name="oNo">object number of the object</param>
        /// <param name="methodId">methodID of the method</param>
        /// <returns>Unique key for this method within this object instance</returns>
        public static ulong GetMethodKey(OcaONo oNo, OcaMethodID methodId)
        {
            return ((ulong)oNo.Value << 32) + ((uint)methodId.DefLevel.Value << 16) + methodId.MethodIndex.Value;
        }

        /// <summary>
        /// Generates a dictionary key for a method within a specific object instance
        /// </summary>
        /// <param name="method">the method</param>
        /// <returns>Unique key for this method within this object instance</returns>
        public static ulong GetMethodKey(this OcaMethod method)
        {
            return ((ulong)method.ONo.Value << 32) + ((uint)method.MethodID.DefLevel.Value << 16) + method.MethodID.MethodIndex.Value;
        }

        /// <summary>
        /// Generates a dictionary key for an event within a class of objects.
        /// </summary>
        /// <param name="eventId">The event identifier to encode.</param>
        /// <returns>A sortable key combining definition level (high 16 bits) and event index (low 16 bits).</returns>
        public static int GetEventKey(this OcaEventID eventId)
        {
            return (eventId.DefLevel.Value << 16) + eventId.EventIndex.Value;
        }

        /// <summary>
        /// Generates a dictionary key for an event from a specific OCP1 object on a possibly different device.
        /// </summary>
        /// <param name="oNo">The object number of the emitting object.</param>
        /// <param name="eventId">The event identifier.</param>
        /// <returns>A unique key combining object number (32 bits), definition level (16 bits), and event index (16 bits).</returns>
        public static ulong GetEventKey(OcaONo oNo, OcaEventID eventId)
        {
            return ((ulong)oNo.Value << 32) + ((uint)eventId.DefLevel.Value << 16) + eventId.EventIndex.Value;
        }

        /// <summary>
        /// Generates a dictionary key for an event within a specific object instance.
        /// </summary>
        /// <param name="ocaEvent">The OCA event instance.</param>
        /// <returns>A unique key combining the emitter object number, definition level, and event index.</returns>
        public static ulong GetEventKey(this OcaEvent ocaEvent)
        {
            return ((ulong)ocaEvent.EmitterONo.Value << 32) + ((uint)ocaEvent.EventID.DefLevel.Value << 16) + ocaEvent.EventID.EventIndex.Value;
        }

    }
}
