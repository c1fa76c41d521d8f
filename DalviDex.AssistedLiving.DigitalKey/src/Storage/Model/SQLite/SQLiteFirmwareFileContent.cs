/*
 * Holds a firmware file's content as a single text column and copies it to and from the domain
 * FirmwareFileContent once the base mapping has succeeded. A null argument or any other type gives
 * false.
 */
using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteFirmwareFileContent : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_CONTENT = "Content";

        /// <summary>
        /// No MaxLength is set, so the column is declared as text without a size, and the whole
        /// string is loaded whenever a full row is read.
        /// </summary>
        [Column("Content")]
        public string Content { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
                return false;

            DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFileContent firmwareFileContent = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFileContent;
            if (firmwareFileContent != null)
            {
                this.Content = firmwareFileContent.Content;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
                return false;

            DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFileContent firmwareFileContent = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFileContent;
            if (firmwareFileContent != null)
            {
                firmwareFileContent.Content = this.Content;

                return true;
            }

            return false;
        }
    }
}
