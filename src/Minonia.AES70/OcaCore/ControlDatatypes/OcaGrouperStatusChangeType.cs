namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of possible events for which groupers generate StatusChange notifications.
    /// </summary>
    public enum OcaGrouperStatusChangeType
    {
        /// <summary>
        /// CitizenAdded
        /// </summary>
        citizenAdded = 1,

        /// <summary>
        /// CitizenDeleted
        /// </summary>
        citizenDeleted = 2,

        /// <summary>
        /// CitizenConnectionLost
        /// </summary>
        citizenConnectionLost = 3,

        /// <summary>
        /// CitizenConnectionReEstablished
        /// </summary>
        citizenConnectionReEstablished = 4,

        /// <summary>
        /// CitizenError
        /// </summary>
        citizenError = 5,

        /// <summary>
        /// Enrollment
        /// </summary>
        enrollment = 6,

        /// <summary>
        /// UnEnrollment
        /// </summary>
        unEnrollment = 7
    }
}
