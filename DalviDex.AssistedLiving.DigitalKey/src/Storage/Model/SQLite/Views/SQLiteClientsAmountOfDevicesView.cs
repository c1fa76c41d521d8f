/*
 * Holds one row of per-client device counts and converts it into a ClientsAmountOfDevicesView
 * model. It implements IMappedModelObject directly, without the report base classes, so no mapping
 * call is chained. Only MapToModel copies data, namely the two client ids and five counts;
 * MapFromModel always returns false.
 */
using SharedCore.Model.Mapper;
using DalviDex.AssistedLiving.DigitalKey.Model.Views;

namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite.Views
{
    class SQLiteClientsAmountOfDevicesView : IMappedModelObject
    {
        [global::SQLite.Column("ClientId")]
        public string ClientId { get; set; } = string.Empty;

        [global::SQLite.Column("ClientExternalId")]
        public string ClientExternalId { get; set; } = string.Empty;

        [global::SQLite.Column("LockCount")]
        public int LockCount { get; set; }

        [global::SQLite.Column("LocationCount")]
        public int LocationCount { get; set; }

        [global::SQLite.Column("KeysafeCount")]
        public int KeysafeCount { get; set; }

        [global::SQLite.Column("MedicCount")]
        public int MedicCount { get; set; }

        [global::SQLite.Column("BluetoothTagCount")]
        public int BluetoothTagCount { get; set; }

        #region Methods

        // Public methods
        public bool MapFromModel(object modelObject)
        {
            // No model-to-row direction exists; callers get false and the properties keep their
            // values.
            return false;
        }

        public bool MapToModel(object modelObject)
        {
            ClientsAmountOfDevicesView amountOfDevicesView = modelObject as ClientsAmountOfDevicesView;

            // A null or differently typed argument makes the cast null, and the method returns
            // false without writing anything.
            if (amountOfDevicesView != null)
            {
                amountOfDevicesView.ClientId = ClientId;
                amountOfDevicesView.ClientExternalId = ClientExternalId;

                amountOfDevicesView.LockCount = LockCount;
                amountOfDevicesView.LocationCount = LocationCount;
                amountOfDevicesView.KeysafeCount = KeysafeCount;
                amountOfDevicesView.MedicCount = MedicCount;
                amountOfDevicesView.BluetoothTagCount = BluetoothTagCount;

                return true;


            }

            return false;
        }
        #endregion
    }
}
