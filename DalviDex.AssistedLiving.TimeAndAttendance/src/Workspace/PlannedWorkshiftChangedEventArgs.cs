using System;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Workspace
{
    /// <summary>
    /// Raised when changes to the planned shift behind the active shift are waiting for the user;
    /// carries the title and message to show.
    /// </summary>
    public class PlannedWorkshiftChangedEventArgs : EventArgs
    {
        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
    }
}
