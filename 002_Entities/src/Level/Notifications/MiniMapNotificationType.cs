namespace Level.Notifications
{
    /// <summary>
    /// Types of mini map notifications.
    /// </summary>
    public enum MiniMapNotificationType
    {
        /// <summary>
        /// Selects the marker style on the minimap.
        /// </summary>
        Generic, UnitAttack, BaseAttack
    }
}
