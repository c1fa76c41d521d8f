/*
 * Declares EmbeddedAttribute, NullableAttribute and NullableContextAttribute in the namespaces
 * where the C# compiler looks them up by name. This lets nullable annotations compile and be
 * recorded in metadata even when the referenced framework does not provide these types. The
 * attributes hold only the data their constructors store.
 */
using Android.Bluetooth;
using Microsoft.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Microsoft.CodeAnalysis
{
    // Polyfills for code analysis attributes

    sealed class EmbeddedAttribute : System.Attribute
    {

    }
}
namespace System.Runtime.CompilerServices
{

    // Polyfills for compiler attributes (so they work for all C# versions)

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    sealed partial class NullableAttribute : System.Attribute
    {
        /// <summary>
        /// Holds one nullability flag byte per annotated type position.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// The single-byte form wraps the flag in a one-element array, so NullableFlags is read the
        /// same way whichever constructor was used.
        /// </summary>
        public NullableAttribute(byte c)
        {
            NullableFlags = new byte[] { c };
        }

        public NullableAttribute(byte[] c)
        {
            NullableFlags = c;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    sealed partial class NullableContextAttribute : System.Attribute
    {
        /// <summary>
        /// The default nullability flag for the members of the annotated type or method.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte c)
        {
            Flag = c;
        }
    }
}
