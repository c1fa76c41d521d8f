/*
 * Stores, as an SQLite mapping row, the link between a resource, the online device it is on and
 * that device's AppType. Each direction maps only after the SQLiteMappingObject base mapping
 * succeeds. MapFromModel fills the row from a ResourceOnlineStatusMappings model, and MapToModel
 * copies the row back.
 */
using SharedCore.Model;
using SharedCore.Storage.BaseSQLite.Model;
using SQLite;
using System;
using DalviDex.AssistedLiving.Communication.Model;

namespace DalviDex.AssistedLiving.Communication.Storage.StorageModel
{
    class SQLiteResourceOnlineStatusMappings : SQLiteMappingObject
    {
        /// <summary>
        /// Holds the model's OnlineDeviceId under the name DeviceId, so queries on this table must
        /// use DeviceId.
        /// </summary>
        [Column("DeviceId")]
        public string DeviceId { get; set; } = string.Empty;

        [Column("ResourceId")]
        public string ResourceId { get; set; } = string.Empty;

        [Column("AppType")]
        public AppType AppType { get; set; }


        public override bool MapFromModel(Object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is ResourceOnlineStatusMappings data)
            {
                AppType = data.AppType;
                DeviceId = data.OnlineDeviceId;
                ResourceId = data.ResourceId;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for any other model type, and this class leaves that object unchanged.
        /// </summary>
        public override bool MapToModel(Object modelObject)
        {
            if (!base.MapToModel(modelObject))
                return false;

            if (modelObject is ResourceOnlineStatusMappings data)
            {
                data.AppType = AppType;
                data.OnlineDeviceId = DeviceId;
                data.ResourceId = ResourceId;

                return true;
            }

            return false;
        }
    }
}
