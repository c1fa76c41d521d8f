using System;
using SharedCore.Logging;

namespace SharedCore.Model.Mapper
{
    /// <summary>
    /// An object that copies its fields to and from a model object. Both return false when the
    /// model is of a type it does not handle.
    /// </summary>
    public interface IMappedModelObject
    {
        bool MapFromModel(object modelObject);

        bool MapToModel(object modelObject);
    }

    /// <summary>
    /// Turns wire (JSON) objects into model objects and back, through their IMappedModelObject
    /// mapping.
    /// </summary>
    public class ObjectMapper
    {
        private const string DEBUG_TAG = nameof(ObjectMapper);

        /// <summary>
        /// Creates a TModel and fills it from source. Returns null (default) when source is null
        /// or its mapping refuses the model. The callers pass no parent (null); the wire objects'
        /// mappings take none.
        /// </summary>
        public virtual TModel MapToModel<TSource, TModel>(TSource source, object parent = null) where TModel : new()
        {
            if (source == null)
            {
                return default(TModel);
            }

            TModel model = new TModel();
            if (!MapToModel(source, model, parent))
            {
                Logger.Warn(DEBUG_TAG, $"Unable to map {typeof(TSource).Name} to {typeof(TModel).Name}");
                return default(TModel);
            }

            return model;
        }

        /// <summary>
        /// Fills an existing model from source; false when source cannot map to it.
        /// </summary>
        public virtual bool MapToModel(object source, object model, object parent = null)
        {
            if (source is IMappedModelObject mapped)
            {
                return mapped.MapToModel(model);
            }

            return false;
        }

        /// <summary>
        /// Creates a TTarget and fills it from model. Returns null (default) when model is null or
        /// the mapping refuses it.
        /// </summary>
        public virtual TTarget MapFromModel<TTarget>(object model) where TTarget : new()
        {
            if (model == null)
            {
                return default(TTarget);
            }

            TTarget target = new TTarget();
            if (target is IMappedModelObject mapped && mapped.MapFromModel(model))
            {
                return target;
            }

            Logger.Warn(DEBUG_TAG, $"Unable to map {model.GetType().Name} to {typeof(TTarget).Name}");
            return default(TTarget);
        }
    }

    /// <summary>
    /// The object mapper used by the server connectors.
    /// </summary>
    public class DefaultObjectMapper : ObjectMapper
    {
    }
}
