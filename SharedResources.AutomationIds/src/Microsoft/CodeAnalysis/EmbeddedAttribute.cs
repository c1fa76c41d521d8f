using System;
using System.Runtime.CompilerServices;

namespace Microsoft.CodeAnalysis // This is used because of the way the compiler compiles certain code in newer versions, and if we pass this older compiler will fail. This attribute doesn't exists in .Net as its meant to be completely internal to the C# ehco system
{
    /// <summary>
    /// The compiler finds this type by full name; renaming it or moving it to another namespace
    /// stops it being recognised.
    /// </summary>
    [CompilerGenerated] // This is manually added in the .Net part
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
