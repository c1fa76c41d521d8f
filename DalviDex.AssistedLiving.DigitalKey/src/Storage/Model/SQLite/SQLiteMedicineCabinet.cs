/*
 * Stores a medicine cabinet as a row that adds a description to the columns handled by
 * SQLiteRenritoObjectHolder. Each mapping method calls that base first and then copies
 * Description, returning false if the object is not a MedicineCabinet.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;
    using DalviDex.AssistedLiving.Storage.SQLite.Model;

    internal class SQLiteMedicineCabinet : SQLiteRenritoObjectHolder
    {
        internal static readonly string TABLE_NAME = "MedicineCabinet";

        internal static readonly string COLUMN_DESCRIPTION = "Description";

        /// <summary>
        /// The Description column has no MaxLength here, unlike the 20-character Description in
        /// SQLiteRenritoObject.
        /// </summary>
        [Column("Description")]
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Returns false when the holder base fails or the object is not a MedicineCabinet, and
        /// true after Description is copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            MedicineCabinet? medicineCabinet = modelObject as MedicineCabinet;
            if (medicineCabinet != null)
            {
                this.Description = medicineCabinet.Description;
                return true;
            }
            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (base.MapToModel(modelObject) == false)
            {
                return false;
            }

            MedicineCabinet? medicineCabinet = modelObject as MedicineCabinet;
            if (medicineCabinet != null)
            {
                medicineCabinet.Description = this.Description;
                return true;
            }
            return false;
        }
    }
}
