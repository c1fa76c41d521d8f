/*
 * Base for JSON response types that map to and from SharedCore model objects through
 * IMappedModelObject; it only checks the model's type, and subclasses override both methods to
 * copy fields.
 */
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Model.Mapper;

namespace DalviDex.AssistedLiving.Server.Response
{
    internal class JsonBaseResponse : IMappedModelObject
    {
        /// <summary>
        /// Returns true only when the argument is a BaseObject, false otherwise (null included); no
        /// fields are copied here.
        /// </summary>
        public virtual bool MapFromModel(object modelObject)
        {
            if (modelObject is BaseObject bo)
            {
                return true;
            }
            return false;
        }

        public virtual bool MapToModel(object modelObject)
        {
            if (modelObject is BaseObject bo)
            {
                return true;
            }
            return false;
        }
    }
}
