/*
 * Provides the shared columns for device-backed records: device address, serial number,
 * description and a disconnected flag. These sit on top of the identifiable base columns. Derived
 * row classes such as SQLiteLock call these mapping methods first and add their own columns only
 * if they return true. So a derived row reports success only when the identifiable, Renrito and
 * derived levels all copied their fields.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using SharedCore.Storage.BaseSQLite.Model;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    /// <summary>
    /// This class is abstract, so it only ever appears as the base of a concrete row type.
    /// </summary>
    public abstract class SQLiteRenritoObject : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_DEVICE_ADDRESS = "DeviceAddress";

        internal static readonly string COLUMN_SERIAL_NUMBER = "SerialNumber";

        internal static readonly string COLUMN_DESCRIPTION = "Description";

        internal static readonly string COLUMN_LOCK_DISCONNECTED = "Disconnected";

        /// <summary>
        /// The protected constructor limits construction to derived row classes.
        /// </summary>
        protected SQLiteRenritoObject()
        {
        }

        /// <summary>
        /// The declared sizes are 12 characters for the address, 10 for the serial number and 20
        /// for the description. SQLite stores longer strings anyway, so these sizes are not a
        /// guard.
        /// </summary>
        [global::SQLite.Column("DeviceAddress")]
        [global::SQLite.MaxLength(12)]
        public string DeviceAddress { get; set; } = string.Empty;

        [global::SQLite.Column("SerialNumber")]
        [global::SQLite.MaxLength(10)]
        public string SerialNumber { get; set; } = string.Empty;

        [global::SQLite.Column("Description")]
        [global::SQLite.MaxLength(20)]
        public string Description { get; set; } = string.Empty;

        [global::SQLite.Column("Disconnected")]
        public bool Disconnected { get; set; }

        /// <summary>
        /// Returns false when the identifiable base fails or the object is not a RenritoObject.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            // The cast targets RenritoObject, so any model type derived from it, such as a Lock,
            // passes this check.
            RenritoObject? renritoObject = modelObject as RenritoObject;
            if (renritoObject != null)
            {
                this.DeviceAddress = renritoObject.DeviceAddress;
                this.SerialNumber = renritoObject.SerialNumber;
                this.Description = renritoObject.Description;
                this.Disconnected = renritoObject.Disconnected;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when the identifiable base fails or the object is not a RenritoObject.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) == false)
            {
                return false;
            }

            // Writes into the caller's model object; derived classes rely on these four properties
            // being set before they add their own.
            RenritoObject? renritoObject = modelObject as RenritoObject;
            if (renritoObject != null)
            {
                renritoObject.DeviceAddress = this.DeviceAddress;
                renritoObject.SerialNumber = this.SerialNumber;
                renritoObject.Description = this.Description;
                renritoObject.Disconnected = this.Disconnected;
                return true;
            }
            return false;
        }
    }
}
