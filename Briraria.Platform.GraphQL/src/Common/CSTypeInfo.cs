/*
 * Describes a C# type for code naming, built either from a reflected Type or from a bare name and
 * optional namespace for types with no assembly representation. Each constructor sets the
 * namespace, name and flags, and prepares a lazily computed full name that GetFinalName returns
 * when a namespace is present. The other members derive names from Name: a variable name, a field
 * name and a name with or without its namespace. MakeArray builds a new name-based descriptor for
 * the array form.
 */
using System;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters;

namespace Briraria.Platform.GraphQL.Common
{
    public class CSTypeInfo
    {
        public string Namespace { get; }
        public string Name { get; }
        /// <summary>
        /// Plain concatenation, which can differ from the MetadataNaming-formatted value that
        /// GetFinalName returns.
        /// </summary>
        public string FullName => Namespace + "." + Name;
        /// <summary>
        /// Only the Type constructor sets this; it is null for name-based instances, including
        /// those from MakeArray.
        /// </summary>
        public Type TypeIfStandard { get; }
        public bool IsValueType { get; }
        public bool IsEnum { get; }
        public bool IsInterface { get; }

        /// <summary>
        /// Computed on the first GetFinalName call that finds a namespace; the namespace-less
        /// constructor makes it return Name unchanged.
        /// </summary>
        private Lazy<string> _fullName;

        public CSTypeInfo(Type type)
        {
            Namespace = type.Namespace;
            Name = type.GetName();
            TypeIfStandard = type;
            IsEnum = type.IsEnum;
            IsInterface = type.IsInterface;
            _fullName = new Lazy<string>(() => MetadataNaming.GetTypeFullNameForShortFormat(Namespace, Name));
            IsValueType = type.IsValueType;
        }

        // for predefined types with no assembly representation
        public CSTypeInfo(string name, bool isValueType, bool isEnum = false, bool isInterface = false)
        {
            Namespace = null;
            Name = name;
            _fullName = new Lazy<string>(() => Name);
            IsValueType = isValueType;
            IsEnum = isEnum;
            IsInterface = isInterface;
        }

        // for predefined types with no assembly representation
        public CSTypeInfo(string name, string @namespace, bool isValueType, bool isEnum = false, bool isInterface = false)
        {
            Namespace = @namespace;
            Name = name;
            _fullName = new Lazy<string>(() => MetadataNaming.GetTypeFullNameForShortFormat(@namespace, name));
            IsValueType = isValueType;
            IsEnum = isEnum;
            IsInterface = isInterface;
        }

        private string _defaultVariableName = string.Empty;

        public string DefaultVariableName
        {
            get
            {
                // A value that HasValue accepts wins; otherwise the result is derived from Name by
                // ToFLLC.
                return _defaultVariableName.HasValue() ? _defaultVariableName : Name.ToFLLC();
            }
            set
            {
                _defaultVariableName = value;
            }
        }

        private string _defaultFieldName = string.Empty;

        public string DefaultFieldName
        {
            get
            {
                // Always built from DefaultVariableName, so setting that to "order" makes this
                // "_order".
                return "_" + DefaultVariableName;
            }
        }

        /// <summary>
        /// Without a namespace the bare Name is returned and defaultNamespace is ignored; with one,
        /// the lazy full name is returned, combined with defaultNamespace by MetadataNaming when
        /// that is given.
        /// </summary>
        public string GetFinalName(string defaultNamespace = null)
        {
            if (Namespace.HasValue())
            {
                var fullName = _fullName.Value;
                return defaultNamespace.HasValue() ? MetadataNaming.GetTypeFullName(defaultNamespace, fullName) : fullName;
            }

            return Name;
        }

        public CSTypeInfo MakeArray()
        {
            // Name "Guid" becomes "Guid[]" in the same namespace, with every flag false and
            // TypeIfStandard null.
            return new CSTypeInfo(Name + "[]", Namespace, false, false, false);
        }

        public override string ToString()
        {
            return $"Name = {Name}, Namespace = {Namespace}";
        }

        public string GetNameConsiderNamespace(string defaultNamespace)
        {
            // With defaultNamespace "A.B", a type "X" in "A.B" gives "X", and one in "C.D" gives
            // "C.D.X".
            return defaultNamespace == Namespace ? Name : Namespace + "." + Name;
        }
    }
}
