using System.Collections.Generic;

namespace SharedCore.Model
{
    /// <summary>
    /// A list of model objects.
    /// </summary>
    public class BaseObjectCollection<T> : List<T>
    {
        public BaseObjectCollection()
        {
        }

        public BaseObjectCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }

    /// <summary>
    /// A list of objects that have an id of their own.
    /// </summary>
    public class IdentifiableObjectCollection<T> : List<T>
    {
        public IdentifiableObjectCollection()
        {
        }

        public IdentifiableObjectCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }

    /// <summary>
    /// A list of mapping objects.
    /// </summary>
    public class MappingObjectCollection<T> : List<T>
    {
        public MappingObjectCollection()
        {
        }

        public MappingObjectCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
