/*
 * Stores one receiver link between a message id and a resource id as a SQLite mapping row.
 * CommunicationStorage reads these rows by ResourceId and deletes them by MessageId. The two
 * mapping methods copy both ids only after the base mapping succeeds. They return false for any
 * other model type.
 */
using SQLite;
using DalviDex.AssistedLiving.Communication.Model;
using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.Communication.Storage.StorageModel
{
    class SQLiteAdministrationMessageReceiverMapping : SQLiteMappingObject
    {
        public SQLiteAdministrationMessageReceiverMapping()
        {
        }

        [Column("MessageId")]
        public string MessageId { get; set; } = string.Empty;

        [Column("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;



        /// <summary>
        /// Copies both ids into the row, but only after the base class has mapped its own part.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is AdministrationMessageReceiverMapping administrationMessageReceiverMapping)
            {
                MessageId = administrationMessageReceiverMapping.MessageId;
                ResourceId = administrationMessageReceiverMapping.ResourceId;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false without copying when the target is not a receiver mapping.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is AdministrationMessageReceiverMapping administrationMessageReceiverMapping)
            {
                administrationMessageReceiverMapping.MessageId = MessageId;
                administrationMessageReceiverMapping.ResourceId = ResourceId;

                return true;
            }
            return false;
        }
    }
}
