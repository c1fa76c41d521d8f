namespace SharedCore.Model.EventManager
{
    /// <summary>
    /// What happened to a stored model object.
    /// </summary>
    public enum EventType
    {
        Inserted,
        Updated,
        Deleted,
        /// <summary>
        /// All objects of the type were removed at once (the table was cleared).
        /// </summary>
        Cleared
    }
}
