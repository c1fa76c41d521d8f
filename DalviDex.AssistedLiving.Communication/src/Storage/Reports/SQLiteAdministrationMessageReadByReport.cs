/*
 * Maps an administration-message read-by report between its model object and an SQLite row, adding
 * MessageId and ResourceId columns to those of SQLiteReport. In both directions the base mapping
 * runs first and the two ids are copied afterwards. True comes back only when both steps succeed.
 */
using SharedCore.Model;
using SQLite;
using System;
using DalviDex.AssistedLiving.Communication.Model.Reports;
using DalviDex.AssistedLiving.Storage.SQLite.Model.Reports;

namespace DalviDex.AssistedLiving.Communication.Storage.Reports
{
    class SQLiteAdministrationMessageReadByReport : SQLiteReport
    {

        [Column("MessageId")]
        public string MessageId { get; set; } = string.Empty;

        [Column("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;


        /// <summary>
        /// Returns false without touching the ids if the base mapping fails or the object is some
        /// other type. In the second case the base may already have copied its own fields.
        /// </summary>
        public override bool MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is AdministrationMessageReadByReport data)
            {
                MessageId = data.MessageId;
                ResourceId = data.ResourceId;

                return true;
            }

            return false;
        }

        public override bool MapToModel(Object modelObject)
        {
            if (!base.MapToModel(modelObject))
                return false;

            if (modelObject is AdministrationMessageReadByReport data)
            {
                data.MessageId = MessageId;
                data.ResourceId = ResourceId;

                return true;
            }

            return false;
        }
    }
}
