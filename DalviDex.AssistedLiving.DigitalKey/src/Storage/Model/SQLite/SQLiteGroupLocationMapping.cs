/*
 * Stores which locations belong to which groups, one group id and one location id per row. It
 * copies the pair to and from the domain GroupLocationMapping after the base mapping runs. A false
 * return means the base call failed, or the argument was null or of another type.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteGroupLocationMapping : SQLiteMappingObject
    {
        internal static readonly string TABLE_NAME = "GroupLocationMapping";
        internal static readonly string COLUMN_GROUP_ID = "GroupId";
        internal static readonly string COLUMN_LOCATION_ID = "LocationId";

        [Column("GroupId")]
        [MaxLength(12)]
        [Indexed]
        public string GroupId { get; set; } = string.Empty;

        /// <summary>
        /// Indexed on its own so all groups of a location can be found without a scan. Like
        /// GroupId, it is declared with twelve characters, a size SQLite itself does not enforce.
        /// </summary>
        [Column("LocationId")]
        [MaxLength(12)]
        [Indexed]
        public string LocationId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.GroupLocationMapping groupLocationMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.GroupLocationMapping;
            if (groupLocationMapping != null)
            {
                this.GroupId = groupLocationMapping.GroupId;
                this.LocationId = groupLocationMapping.LocationId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;

            DalviDex.AssistedLiving.DigitalKey.Model.GroupLocationMapping groupLocationMapping = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.GroupLocationMapping;
            if (groupLocationMapping != null)
            {
                groupLocationMapping.GroupId = this.GroupId;
                groupLocationMapping.LocationId = this.LocationId;

                return true;
            }

            return false;
        }
    }
}
