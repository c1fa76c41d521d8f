/*
 * Holds an online device as a SQLite row with a name and a phone number besides its identity.
 * CommunicationStorage replaces the whole table on each store. The mapping methods copy both
 * fields after the base step and return false for any other model type.
 */
using SQLite;
using SharedCore.Storage.BaseSQLite.Model;
using DalviDex.AssistedLiving.Communication.Model;

namespace DalviDex.AssistedLiving.Communication.Storage.StorageModel
{
    class SQLiteOnlineDevice : SQLiteIdentifiableObject
    {
        public SQLiteOnlineDevice()
        {
        }

        [Column("Name")]
        public string Name { get; set; } = string.Empty;

        [Column("Phonenumber")]
        public string Phonenumber { get; set; } = string.Empty;


        /// <summary>
        /// A base failure returns false before the name and phone number are copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject)) return false;
            if (modelObject is OnlineDevice onlineDevice)
            {
                Name = onlineDevice.Name;
                Phonenumber = onlineDevice.Phonenumber;

                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject)) return false;
            if (modelObject is OnlineDevice onlineDevice)
            {
                onlineDevice.Name = Name;
                onlineDevice.Phonenumber = Phonenumber;

                return true;
            }
            return false;
        }
    }
}
