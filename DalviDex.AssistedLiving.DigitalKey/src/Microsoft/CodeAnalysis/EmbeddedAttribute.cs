/*
 * Declares an empty, sealed attribute class that has no data or behaviour.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    sealed class EmbeddedAttribute : Attribute
    {
    }
}
