/*
 * Stores a break as a SQLite row and maps it to and from the Break model, keeping start and end
 * times in UTC.
 */
using System;
using SharedCore.Storage.BaseSQLite.Model;
using SQLite;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace DalviDex.AssistedLiving.PersonalAssistance.Storage.SQLite.Model
{
    internal class SQLiteBreak : SQLiteIdentifiableObject
    {
        /// <summary>
        /// Column names for queries; each equals its property's name, which is also the name given
        /// in the Column attribute.
        /// </summary>
        internal static readonly string COLUMN_START_TIME = nameof(StartTime);
        internal static readonly string COLUMN_END_TIME = nameof(EndTime);
        internal static readonly string COLUMN_WORKSHIFT_ID = nameof(WorkshiftId);


        [Column(nameof(StartTime))]
        public DateTime StartTime
        {
            get;
            set;
        }

        [Column(nameof(EndTime))]
        public DateTime EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to an empty string, so a new row does not hold a null workshift id before
        /// mapping.
        /// </summary>
        [Column(nameof(WorkshiftId))]
        public string WorkshiftId
        {
            get;
            set;
        } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            // The base class maps the shared identity fields first; if that fails, the break
            // fields are left untouched.
            if (base.MapFromModel(modelObject) is false)
                return false;

            // Any object that is not a Break yields false, even though the base fields may already
            // have been mapped.
            if (modelObject is Break model)
            {
                // ToUniversalTime converts local or unspecified times from the device's zone, e.g.
                // 09:00 local at UTC+2 becomes 07:00; a value already marked UTC is unchanged.
                this.StartTime = model.StartTime.ToUniversalTime();
                this.EndTime = model.EndTime.ToUniversalTime();
                this.WorkshiftId = model.WorkshiftId;
                return true;
            }
            else
                return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) is false)
                return false;

            if (modelObject is Break model)
            {
                // SpecifyKind only relabels the stored value as UTC without shifting it, matching
                // how MapFromModel wrote it: 07:00 stays 07:00 UTC.
                model.StartTime = DateTime.SpecifyKind(this.StartTime, DateTimeKind.Utc);
                model.EndTime = DateTime.SpecifyKind(this.EndTime, DateTimeKind.Utc);
                model.WorkshiftId = this.WorkshiftId;
                return true;
            }
            else
                return false;
        }
    }
}
