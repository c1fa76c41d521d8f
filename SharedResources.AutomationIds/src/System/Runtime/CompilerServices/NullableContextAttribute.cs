using System;

namespace System.Runtime.CompilerServices // In the BCL to make C#8/9 compiler support use it. We define what we need here.
{
    [CompilerGenerated] // This is manually added in the .Net part
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method |
        AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        /// <summary>
        /// The byte is the default nullability for members in scope that carry no NullableAttribute
        /// of their own.
        /// </summary>
        public NullableContextAttribute(byte a)
        {
            Flag = a;
        }
    }
}
