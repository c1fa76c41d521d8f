/*
 * Stores an administration message as one SQLite row with seven columns besides its identity.
 * MapFromModel and MapToModel copy those seven fields between the row and an
 * AdministrationMessage. Each first lets the base class map its own part. Both return false,
 * copying nothing here, if the base step fails or the object is not an AdministrationMessage.
 */
using System;
using SQLite;
using DalviDex.AssistedLiving.Communication.Model;
using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.Communication.Storage.StorageModel
{
    class SQLiteAdministrationMessage : SQLiteIdentifiableObject
    {
        public SQLiteAdministrationMessage()
        {
        }

        /// <summary>
        /// Text columns start as empty strings, but mapping from a model assigns whatever value the
        /// model holds.
        /// </summary>
        [Column("Message")]
        public string Message { get; set; } = string.Empty;

        [Column("ResourceName")]
        public string ResourceName { get; set; } = string.Empty;

        [Column("RoleTypeName")]
        public string RoleTypeName { get; set; } = string.Empty;

        [Column("OrganizationName")]
        public string OrganizationName { get; set; } = string.Empty;

        [Column("WrittenAt")]
        public DateTime WrittenAt { get; set; }

        [Column("ValidTo")]
        public DateTime ValidTo { get; set; }

        [Column("LastChangedAt")]
        public DateTime LastChangedAt { get; set; }



        /// <summary>
        /// The base mapping runs first and short-circuits, so a failure there leaves these columns
        /// unchanged.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is AdministrationMessage administrationMessage)
            {
                Message = administrationMessage.Message;
                WrittenAt = administrationMessage.WrittenAt;
                ValidTo = administrationMessage.ValidTo;
                LastChangedAt = administrationMessage.LastChangedAt;
                ResourceName = administrationMessage.ResourceName;
                OrganizationName = administrationMessage.OrganizationName;
                RoleTypeName = administrationMessage.RoleTypeName;

                return true;
            }
            return false;
        }
        /// <summary>
        /// Mirrors MapFromModel field for field, so a value written and then read back comes back
        /// unchanged.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is AdministrationMessage administrationMessage)
            {
                administrationMessage.Message = Message;
                administrationMessage.WrittenAt = WrittenAt;
                administrationMessage.ValidTo = ValidTo;
                administrationMessage.LastChangedAt = LastChangedAt;
                administrationMessage.ResourceName = ResourceName;
                administrationMessage.OrganizationName = OrganizationName;
                administrationMessage.RoleTypeName = RoleTypeName;

                return true;
            }
            return false;
        }
    }
}
