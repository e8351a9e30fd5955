namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Enum of possible types of changes to object properties,
    /// used in OcaPropertyChangedEvent notifications
    /// to indicate what type of event triggered the notification.
    /// </summary>
    public enum OcaPropertyChangeType
    {
        /// <summary>
        /// Property value changed
        /// On receipt of a notification, update the property value using OcaPropertyChangedEvent.ChangedValue.
        /// </summary>
        CurrentChanged = 1,

        /// <summary>
        /// Property Min limit value changed.
        /// On receipt of a notification, update the Min limit using OcaPropertyChangedEvent.ChangedValue.
        /// </summary>
        MinChanged = 2,

        /// <summary>
        /// Property Max limit value changed.
        /// On receipt of a notification, update the Max limit using OcaPropertyChangedEvent.ChangedValue.
        /// </summary>
        MaxChanged = 3,

        /// <summary>
        /// Item added to the indexed collection of items.
        /// On receipt of a notification, add the item using OcaPropertyChangedEvent.ChangedValue.
        /// </summary>
        ItemAdded = 4,

        /// <summary>
        /// An item in the collection of items has changed.
        /// On receipt of a notification, update the item using OcaPropertyChangedEvent.ChangedValue.
        /// </summary>
        ItemChanged = 5,

        /// <summary>
        /// Item deleted from the indexed collection of items.
        /// On receipt of a notification, remove the item using OcaPropertyChangedEvent.ChangedValue.
        /// </summary>
        ItemDeleted = 6,
    }
}
