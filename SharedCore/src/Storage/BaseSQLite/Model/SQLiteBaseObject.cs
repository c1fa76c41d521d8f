using SharedCore.Model;
using SharedCore.Model.Mapper;
using SQLite;

namespace SharedCore.Storage.BaseSQLite.Model
{
    /// <summary>
    /// Base of every stored row: copies its columns to and from a model object. The table is
    /// named after the row class.
    /// </summary>
    public abstract class SQLiteBaseObject : IMappedModelObject
    {
        /// <summary>
        /// False when there is no model object to map from.
        /// </summary>
        public virtual bool MapFromModel(object modelObject)
        {
            return modelObject != null;
        }

        /// <summary>
        /// False when there is no model object to map to.
        /// </summary>
        public virtual bool MapToModel(object modelObject)
        {
            return modelObject != null;
        }
    }

    /// <summary>
    /// A row of a model object with an id of its own; the id is the row's primary key.
    /// </summary>
    public abstract class SQLiteIdentifiableObject : SQLiteBaseObject
    {
        public const string COLUMN_OBJECT_ID = "ObjectId";

        [PrimaryKey, Column(COLUMN_OBJECT_ID)]
        public string ObjectId { get; set; } = string.Empty;

        public override bool MapFromModel(object modelObject)
        {
            if (!base.MapFromModel(modelObject))
            {
                return false;
            }

            if (modelObject is IdentifiableObject identifiableObject)
            {
                this.ObjectId = identifiableObject.ObjectId;
                return true;
            }

            return false;
        }

        public override bool MapToModel(object modelObject)
        {
            if (!base.MapToModel(modelObject))
            {
                return false;
            }

            if (modelObject is IdentifiableObject identifiableObject)
            {
                identifiableObject.ObjectId = this.ObjectId;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// A row of a mapping object (a MappingObject, or a plain BaseObject such as a client
    /// convenience-list entry); it has a running number as its key.
    /// </summary>
    public abstract class SQLiteMappingObject : SQLiteBaseObject
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public override bool MapFromModel(object modelObject)
        {
            return base.MapFromModel(modelObject) && modelObject is BaseObject;
        }

        public override bool MapToModel(object modelObject)
        {
            return base.MapToModel(modelObject) && modelObject is BaseObject;
        }
    }
}
