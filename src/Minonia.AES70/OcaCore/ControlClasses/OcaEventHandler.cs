/*
 * Abstract AES70 event-handler class on definition level 3, whose HandleEvent hook is a virtual
 * no-op for derived classes to override.
 */
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
namespace Minonia.AES70.OcaCore.ControlClasses
{
    [OcaControlClass]
    public abstract class OcaEventHandler : OcaAgent
    {
        /// <summary>
        /// The new modifier hides the agent-level ClassIdentification so this class reports its own
        /// ID "1.2.8".
        /// </summary>
        public static new readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification(classID: "1.2.8", classVersion: 2);

        private const ushort DefLevel = 3;
        private OcaMethodID onEventMethodID = new OcaMethodID(DefLevel, 1);
        protected OcaEventHandler(IOcpGateway gateway) : base(gateway) { }
        protected virtual void HandleEvent(OcaEventData eventData) { }
    }
}
