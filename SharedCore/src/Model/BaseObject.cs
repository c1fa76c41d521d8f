using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SharedCore.Model
{
    /// <summary>
    /// Base of every model object; tells bound views when a property changes.
    /// </summary>
    public abstract class BaseObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A model object with an id of its own (the server's id).
    /// </summary>
    public abstract class IdentifiableObject : BaseObject
    {
        public string ObjectId { get; set; } = string.Empty;

        /// <summary>
        /// Two objects are equal when they are of the same type and have the same ObjectId.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null || obj.GetType() != GetType())
            {
                return false;
            }

            return string.Equals(((IdentifiableObject)obj).ObjectId, ObjectId);
        }

        public override int GetHashCode()
        {
            return ObjectId?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return $"{GetType().Name} {ObjectId}";
        }
    }

    /// <summary>
    /// A model object that links two other objects (many-to-many); it has no id of its own.
    /// </summary>
    public abstract class MappingObject : BaseObject
    {
    }
}
