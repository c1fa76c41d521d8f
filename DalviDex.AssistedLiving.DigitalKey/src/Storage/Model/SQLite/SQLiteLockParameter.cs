/*
 * Stores one parameter entry of a lock parameter file, holding the file name, a key, a short
 * value, an options integer and a position. Rows for the same file share a FileName, which is
 * indexed so a whole file's parameters can be loaded together. The class derives from
 * SQLiteBaseObject, and each mapping method calls that base before copying its five fields in
 * either direction.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    internal class SQLiteLockParameter : SQLiteBaseObject
    {
        /// <summary>
        /// These public constants name the table and columns so queries can be built without
        /// literal strings.
        /// </summary>
        public static readonly string TABLE_NAME = "LockParameter";
        
        public static readonly string COLUMN_FILE_NAME = "FileName";

        public static readonly string COLUMN_KEY = "Key";

        public static readonly string COLUMN_VALUE = "Value";

        public static readonly string COLUMN_OPTIONS = "Options";

        public static readonly string COLUMN_POSITION = "Position";

        /// <summary>
        /// FileName groups parameters by file; the index makes loading all rows of one file a keyed
        /// lookup.
        /// </summary>
        [Column("FileName")]
        [MaxLength(12)]
        [Indexed]
        public string FileName { get; set; } = string.Empty;

        [Column("Key")]
        [MaxLength(20)]
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// Value is a 16-bit short, so it must fit the range -32768 to 32767 in the model too.
        /// </summary>
        [Column("Value")]
        [MaxLength(12)]
        public short Value { get; set; }

        [Column("Options")]
        [MaxLength(12)]
        public int Options { get; set; }

        /// <summary>
        /// Position is copied as given, and nothing in this class orders rows by it.
        /// </summary>
        [Column("Position")]
        [MaxLength(12)]
        public int Position { get; set; }

        /// <summary>
        /// Returns false if the base step fails or the object is not a LockParameter; otherwise all
        /// five fields are copied and it returns true.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            LockParameter? lockParameter = modelObject as LockParameter;
            if (lockParameter != null)
            {
                FileName = lockParameter.FileName;
                Key = lockParameter.Key;
                Value = lockParameter.Value;
                Options = lockParameter.Options;
                Position = lockParameter.Position;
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

            LockParameter? lockParameter = modelObject as LockParameter;
            if (lockParameter != null)
            {
                lockParameter.FileName = FileName;
                lockParameter.Key = Key;
                lockParameter.Value = Value;
                lockParameter.Options = Options;
                lockParameter.Position = Position;
                return true;
            }
            return false;
        }
    }
}
