/*
 * Adds a description column to the fields that SQLiteRenritoObjectHolder already maps, and copies
 * it to and from the domain KeySafe. Each direction first calls the base mapping and returns false
 * when that fails or the argument is not a KeySafe.
 */
using SQLite;

using DalviDex.AssistedLiving.Storage.SQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteKeySafe : SQLiteRenritoObjectHolder
    {
        internal static readonly string TABLE_NAME = "KeySafes";
        internal static readonly string COLUMN_DESCRIPTION = "Description";

        /// <summary>
        /// Declared without MaxLength, unlike the Location text columns, so its column is declared
        /// with no size.
        /// </summary>
        [Column("Description")]
        public string Description { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.KeySafe keySafe = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.KeySafe;
            if (keySafe != null)
            {
                this.Description = keySafe.Description;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.KeySafe keySafe = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.KeySafe;
            if (keySafe != null)
            {
                keySafe.Description = this.Description;

                return true;
            }

            return false;
        }
    }
}
