/*
 * Internal marker attribute for classes, delegates, enums, interfaces and structs; it carries no
 * data.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Struct, AllowMultiple = false)]
    internal sealed class EmbeddedAttribute : Attribute { }
}
