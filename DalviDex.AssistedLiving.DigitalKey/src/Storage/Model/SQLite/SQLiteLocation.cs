/*
 * Stores a location's lock placement, description, street address, zip code and city on top of the
 * fields SQLiteRenritoObjectHolder maps, and copies all five to and from the domain Location.
 * MapFromModel and MapToModel run the base mapping first. If it fails, or the argument is null or
 * not a Location, they return false and leave these fields as they were.
 */
using SQLite;

using DalviDex.AssistedLiving.Storage.SQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteLocation : SQLiteRenritoObjectHolder
    {
        internal static readonly string TABLE_NAME = "Locations";
        internal static readonly string COLUMN_LOCK_PLACEMENT = "LockPlacement";
        internal static readonly string COLUMN_DESCRIPTION = "Description";
        internal static readonly string COLUMN_ADDRESS = "Address";
        internal static readonly string COLUMN_ZIPCODE = "ZipCode";
        internal static readonly string COLUMN_CITY = "City";

        /// <summary>
        /// Every text column here is declared with 32 characters. SQLite does not enforce that
        /// size, so longer values are stored in full unless callers trim them.
        /// </summary>
        [Column("LockPlacement")]
        [MaxLength(32)]
        public string LockPlacement { get; set; } = string.Empty;

        [Column("Description")]
        [MaxLength(32)]
        public string Description { get; set; } = string.Empty;

        [Column("Address")]
        [MaxLength(32)]
        public string Address { get; set; } = string.Empty;

        [Column("ZipCode")]
        [MaxLength(32)]
        public string ZipCode { get; set; } = string.Empty;

        [Column("City")]
        [MaxLength(32)]
        public string City { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Location location = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Location;
            if (location != null)
            {
                this.LockPlacement = location.LockPlacement;
                this.Description = location.Description;
                this.Address = location.Address;
                this.ZipCode = location.ZipCode;
                this.City = location.City;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.Location location = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.Location;
            // Overwrites all five fields on the caller's Location in place, so the values it held
            // before are lost.
            if (location != null)
            {
                location.LockPlacement = this.LockPlacement;
                location.Description = this.Description;
                location.Address = this.Address;
                location.ZipCode = this.ZipCode;
                location.City = this.City;

                return true;
            }

            return false;
        }
    }
}
