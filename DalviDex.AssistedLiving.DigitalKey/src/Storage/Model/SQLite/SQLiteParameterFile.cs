/*
 * Stores a parameter file's name and version number on top of the identifiable base columns. Both
 * mapping methods call the base first and then copy the two fields, returning false for any object
 * that is not a ParameterFile.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Storage.Model.SQLite
{
    using System;
    using SharedCore.Storage.BaseSQLite.Model;
    using global::SQLite;
    using DalviDex.AssistedLiving.DigitalKey.Model;

    internal class SQLiteParameterFile : SQLiteIdentifiableObject
    {
        internal static readonly string COLUMN_NAME = "Name";

        internal static readonly string COLUMN_VERSION = "Version";

        /// <summary>
        /// The name is declared with 12 characters, the same size as the FileName column of the
        /// parameter rows that belong to a file.
        /// </summary>
        [Column("Name")]
        [MaxLength(12)]
        public string Name { get; set; } = string.Empty;

        [Column("Version")]
        public int Version { get; set; }

        /// <summary>
        /// Returns false if the base fails or the object is not a ParameterFile, and true once Name
        /// and Version are copied.
        /// </summary>
        public override bool MapFromModel(object modelObject)
        {
            if (base.MapFromModel(modelObject) == false)
            {
                return false;
            }

            ParameterFile? parameterFile = modelObject as ParameterFile;
            if (parameterFile != null)
            {
                Name = parameterFile.Name;
                Version = parameterFile.Version;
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

            ParameterFile? parameterFile = modelObject as ParameterFile;
            if (parameterFile != null)
            {
                parameterFile.Name = Name;
                parameterFile.Version = Version;
                return true;
            }
            return false;
        }
    }
}
