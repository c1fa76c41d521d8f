/*
 * Defines an attribute that holds a readonly byte array of flags. It is built either from one
 * byte, wrapped in a one-element array, or from an array taken as given.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte a)
        {
            NullableFlags = new byte[] { a };
        }

        public NullableAttribute(byte[] a)
        {
            // The field keeps a reference to the caller's array, so later changes to that array
            // show through the readonly field.
            NullableFlags = a;
        }
    }
}
