using System;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    /// <summary>
    /// Event args containing a newly created lock report.
    /// </summary>
    internal class LockReportCreatedEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new instance of the lock report event arguments.
        /// </summary>
        public LockReportCreatedEventArgs(LockReport report)
        {
            // The report is stored as passed; a null report is not rejected here.
            Report = report;
        }

        public LockReport Report { get; }
    }
}
