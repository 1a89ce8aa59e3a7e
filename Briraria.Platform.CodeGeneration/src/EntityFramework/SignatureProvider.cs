using System.Collections.Immutable;
using System.Linq;
using System.Reflection.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    /// <summary>
    /// Decodes metadata signatures to C# type names in the form Roslyn's ToDisplayString gives
    /// them: keywords for primitive types ("int", "string"), "T?" for Nullable&lt;T&gt;, full
    /// names otherwise ("System.Guid", "System.Collections.Generic.List&lt;int&gt;"), so that
    /// referenced and source properties can be compared by CSharpTypeNameComparer and written as
    /// property types.
    /// </summary>
    public sealed class SignatureProvider : ISignatureTypeProvider<string, object>
    {
        public static SignatureProvider Default { get; } = new SignatureProvider();

        private SignatureProvider()
        {
        }

        public string GetPrimitiveType(PrimitiveTypeCode typeCode)
        {
            switch (typeCode)
            {
                case PrimitiveTypeCode.Boolean: return "bool";
                case PrimitiveTypeCode.Byte: return "byte";
                case PrimitiveTypeCode.SByte: return "sbyte";
                case PrimitiveTypeCode.Char: return "char";
                case PrimitiveTypeCode.Int16: return "short";
                case PrimitiveTypeCode.UInt16: return "ushort";
                case PrimitiveTypeCode.Int32: return "int";
                case PrimitiveTypeCode.UInt32: return "uint";
                case PrimitiveTypeCode.Int64: return "long";
                case PrimitiveTypeCode.UInt64: return "ulong";
                case PrimitiveTypeCode.Single: return "float";
                case PrimitiveTypeCode.Double: return "double";
                case PrimitiveTypeCode.String: return "string";
                case PrimitiveTypeCode.Object: return "object";
                case PrimitiveTypeCode.Void: return "void";
                case PrimitiveTypeCode.IntPtr: return "System.IntPtr";
                case PrimitiveTypeCode.UIntPtr: return "System.UIntPtr";
                default: return "System.TypedReference";
            }
        }

        public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind)
        {
            var definition = reader.GetTypeDefinition(handle);
            var name = StripArity(reader.GetString(definition.Name));

            // A nested type is named through its declaring type, e.g. "Ns.Outer.Inner".
            var declaringType = definition.GetDeclaringType();
            if (!declaringType.IsNil)
            {
                return GetTypeFromDefinition(reader, declaringType, rawTypeKind) + "." + name;
            }

            return Qualify(reader.GetString(definition.Namespace), name);
        }

        public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
        {
            var reference = reader.GetTypeReference(handle);
            var name = StripArity(reader.GetString(reference.Name));

            // A nested type's resolution scope is the reference to its declaring type.
            if (reference.ResolutionScope.Kind == HandleKind.TypeReference)
            {
                return GetTypeFromReference(reader, (TypeReferenceHandle)reference.ResolutionScope, rawTypeKind) + "." + name;
            }

            return Qualify(reader.GetString(reference.Namespace), name);
        }

        public string GetTypeFromSpecification(MetadataReader reader, object genericContext, TypeSpecificationHandle handle, byte rawTypeKind)
        {
            return reader.GetTypeSpecification(handle).DecodeSignature(this, genericContext);
        }

        public string GetGenericInstantiation(string genericType, ImmutableArray<string> typeArguments)
        {
            if (genericType == "System.Nullable" && typeArguments.Length == 1)
            {
                return typeArguments[0] + "?";
            }

            return genericType + "<" + string.Join(", ", typeArguments) + ">";
        }

        public string GetSZArrayType(string elementType) => elementType + "[]";

        public string GetArrayType(string elementType, ArrayShape shape) => elementType + "[" + new string(',', shape.Rank - 1) + "]";

        /// <summary>
        /// A ref-returning property shows its type without "ref", as ToDisplayString does.
        /// </summary>
        public string GetByReferenceType(string elementType) => elementType;

        public string GetPointerType(string elementType) => elementType + "*";

        public string GetPinnedType(string elementType) => elementType;

        public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) => unmodifiedType;

        public string GetFunctionPointerType(MethodSignature<string> signature)
        {
            return "delegate*<" + string.Join(", ", signature.ParameterTypes.Concat(new[] { signature.ReturnType })) + ">";
        }

        /// <summary>
        /// Without a generic context the parameter names are unknown, so they are numbered.
        /// </summary>
        public string GetGenericTypeParameter(object genericContext, int index) => "T" + index;

        public string GetGenericMethodParameter(object genericContext, int index) => "TMethod" + index;

        private static string Qualify(string @namespace, string name) => string.IsNullOrEmpty(@namespace) ? name : @namespace + "." + name;

        /// <summary>
        /// Drops the generic arity suffix, e.g. "List`1" gives "List".
        /// </summary>
        private static string StripArity(string name)
        {
            var index = name.IndexOf('`');
            return index < 0 ? name : name.Substring(0, index);
        }
    }
}
