using System;

namespace System.Runtime.CompilerServices // In the BCL to make C#8/9 compiler support use it. We define what we need here.
{
    [CompilerGenerated] // This is manually added in the .Net part
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter |
        AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single flag in a one-element array, so NullableFlags is an array for either
        /// constructor.
        /// </summary>
        public NullableAttribute(byte a)
        {
            NullableFlags = new[] {a};
        }

        /// <summary>
        /// One flag per type position: 0 oblivious, 1 not annotated, 2 annotated.
        /// </summary>
        public NullableAttribute(
            byte[] a) // For some reason uses an singleton array for single type, not the byte by itself
        {
            NullableFlags = a;
        }
    }
}
