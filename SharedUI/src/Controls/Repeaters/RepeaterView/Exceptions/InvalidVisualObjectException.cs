using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SharedUI.Controls.Repeaters.RepeaterView.Exceptions
{
    /// <summary>
    /// The protected (info, context) constructor restores only the base Exception state, so
    /// InflatedType keeps typeof(object) and MemberName stays empty there.
    /// </summary>
    [Serializable]
    public class InvalidVisualObjectException : Exception
    {
        /// <summary>
        /// Gets or sets the type of the inflated.
        /// </summary>
        /// <value>
        /// The type of the inflated.
        /// </value>
        public Type InflatedType { get; set; } = typeof(object);
        /// <summary>
        /// Gets or sets the name of the member.
        /// </summary>
        /// <value>
        /// The name of the member.
        /// </value>
        public string MemberName { get; set; } = string.Empty;
        /// <summary> Initializes a new instance of the <see cref="InvalidVisualObjectException" /> class. </summary>
        /// <param name="inflatedtype">The inflated type.</param>
        /// <param name="name">The name.</param>
        public InvalidVisualObjectException(Type inflatedtype, [CallerMemberName] string? name = default) : base(string.Format("Invalid template inflated in {0}. Datatemplates must inflate to Xamarin.Forms.View(and subclasses) or a Xamarin.Forms.ViewCell(or subclasses).\nActual Type received: [{1}]", name, inflatedtype.Name))
        {
            // When name is omitted the compiler supplies the calling member's name, which also
            // goes into the message.
            InflatedType = inflatedtype;
            // An explicit null name is stored as an empty string.
            MemberName = name ?? string.Empty;
        }
        /// <summary> Initializes a new instance of the <see cref="InvalidVisualObjectException" /> class. </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected InvalidVisualObjectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
