/*
 * Stores one read-by link between a message id and a resource id as a SQLite mapping row.
 * CommunicationStorage filters these rows by ResourceId when reading and by MessageId when
 * removing. The two mapping methods copy both ids after the base mapping succeeds. They return
 * false for any other model type.
 */
using SQLite;
using DalviDex.AssistedLiving.Communication.Model;
using SharedCore.Storage.BaseSQLite.Model;

namespace DalviDex.AssistedLiving.Communication.Storage.StorageModel
{
    class SQLiteAdministrationMessageReadByMapping : SQLiteMappingObject
    {
        public SQLiteAdministrationMessageReadByMapping()
        {
        }

        [Column("MessageId")]
        public string MessageId { get; set; } = string.Empty;

        [Column("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;



        /// <summary>
        /// Both ids are copied only after the base mapping has succeeded.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is AdministrationMessageReadByMapping administrationMessageReadByMapping)
            {
                MessageId = administrationMessageReadByMapping.MessageId;
                ResourceId = administrationMessageReadByMapping.ResourceId;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false without copying when the target is not a read-by mapping.
        /// </summary>
        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is AdministrationMessageReadByMapping administrationMessageReadByMapping)
            {
                administrationMessageReadByMapping.MessageId = MessageId;
                administrationMessageReadByMapping.ResourceId = ResourceId;

                return true;
            }
            return false;
        }
    }
}
