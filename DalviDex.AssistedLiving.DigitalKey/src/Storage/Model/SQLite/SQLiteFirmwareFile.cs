/*
 * Records metadata for a firmware file: its UUID, name, description, architecture and content
 * kinds, and three flags. It copies all of them between the row and the domain FirmwareFile. The
 * row has no column for the content itself; about that it carries only the HasDownloadedContent
 * flag. Both map methods run the base mapping first and return false when it fails or when the
 * argument is not a FirmwareFile.
 */
using System;

using SQLite;

using SharedCore.Storage.BaseSQLite.Model;

using DalviDex.AssistedLiving.DigitalKey.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    class SQLiteFirmwareFile : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_UUID = "UUID";
        internal static readonly string COLUMN_NAME = "Name";
        internal static readonly string COLUMN_DESCRIPTION = "Description";
        internal static readonly string COLUMN_CONTENT = "Content";
        internal static readonly string COLUMN_TYPE = "Type";

        [Column("UUID")]
        public string UUID { get; set; } = string.Empty;

        [Column("Name")]
        public string Name { get; set; } = string.Empty;

        [Column("Description")]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// sqlite-net stores both enums as integers, so reordering FirmwareArchitectureType or
        /// FirmwareContentType values changes what stored rows mean.
        /// </summary>
        [Column("ArchitectureType")]
        public DalviDex.AssistedLiving.DigitalKey.Model.FirmwareArchitectureType ArchitectureType { get; set; }

        [Column("ContentType")]
        public DalviDex.AssistedLiving.DigitalKey.Model.FirmwareContentType ContentType { get; set; }

        /// <summary>
        /// Booleans are kept in SQLite as the integers 0 or 1.
        /// </summary>
        [Column("IsCritical")]
        public bool IsCritical { get; set; }

        /// <summary>
        /// The stored column is named IsB3Fota while the property is IsFota, so raw SQL and where
        /// clauses written as text must use IsB3Fota.
        /// </summary>
        [Column("IsB3Fota")]
        public bool IsFota { get; set; }

        [Column("HasDownloadedContent")]
        public bool HasDownloadedContent { get; set; }

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
                return false;

            DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile firmwareFile = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile;
            if (firmwareFile != null)
            {
                this.UUID = firmwareFile.UUID;
                this.Name = firmwareFile.Name;
                this.Description = firmwareFile.Description;
                this.ArchitectureType = firmwareFile.ArchitectureType;
                this.ContentType = firmwareFile.ContentType;
                this.IsCritical = firmwareFile.IsCritical;
                this.IsFota = firmwareFile.IsFota;
                this.HasDownloadedContent = firmwareFile.HasDownloadedContent;

                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
                return false;

            DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile firmwareFile = modelObject as DalviDex.AssistedLiving.DigitalKey.Model.FirmwareFile;
            // All eight fields are overwritten on the target, so a partly filled FirmwareFile
            // passed in loses its own values for them.
            if (firmwareFile != null)
            {
                firmwareFile.UUID = this.UUID;
                firmwareFile.Name = this.Name;
                firmwareFile.Description = this.Description;
                firmwareFile.ArchitectureType = this.ArchitectureType;
                firmwareFile.ContentType = this.ContentType;
                firmwareFile.IsCritical = this.IsCritical;
                firmwareFile.IsFota = this.IsFota;
                firmwareFile.HasDownloadedContent = this.HasDownloadedContent;

                return true;
            }

            return false;
        }
    }
}
