using SharedCore.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    /// <summary>
    /// Note types for activity notes.
    /// </summary>
    public class ActivityNoteType : IdentifiableObject
    {
        #region Properties
        
        /// <summary>
        /// Sort order for the note types.
        /// </summary>
        public int SortOrder { get; set; }
        /// <summary>
        /// Display name; type order comes from SortOrder rather than from this name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        #endregion
    }
}
