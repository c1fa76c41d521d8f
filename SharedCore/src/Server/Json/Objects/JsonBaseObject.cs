using SharedCore.Model.Mapper;

namespace SharedCore.Server.Json.Objects
{
    /// <summary>
    /// Base of the server's JSON objects; subclasses copy their fields to and from a model.
    /// </summary>
    public abstract class JsonBaseObject : IMappedModelObject
    {
        /// <summary>
        /// False when there is no model to map from.
        /// </summary>
        public virtual bool MapFromModel(object modelObject)
        {
            return modelObject != null;
        }

        /// <summary>
        /// False when there is no model to map to.
        /// </summary>
        public virtual bool MapToModel(object modelObject)
        {
            return modelObject != null;
        }
    }
}
