/*
 * Builds CodeDom entity classes and their interfaces from mapping metadata, one property at a
 * time. Each AddProperty call first declares the property on the interface, unless an interface
 * named in "implements" metadata already supplies it. When a class is given, it then adds a
 * backing field, a public property, an optional explicit interface implementation and a branch in
 * a shared string indexer. State travels in CodeObject.UserData: the namespace and context
 * interface name are stored on types, and "Field" and "Column" tags on properties, which
 * FindProperty reads to reuse properties already generated. SetNamespace must run on a type before
 * anything that resolves its names or base types.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework;

internal static class CodeTypeDeclarationExtension
{
    /// <summary>
    /// Names that contain a dot count as already qualified; others are placed in namespaceName, so
    /// "IAudited" in "Shop.Model" becomes "Shop.Model.IAudited" while "Other.IAudited" is returned
    /// unchanged.
    /// </summary>
    private static string GetInterfaceFullName(string namespaceName, string value)
    {
        if (value.Contains("."))
        {
            return value;
        }
        else
        {
            return $"{namespaceName}.{value}";
        }
    }

    /// <summary>
    /// Looks up mappings by the declaration's short name and the default namespace's name,
    /// delegating to the string overload.
    /// </summary>
    public static ITypeMapping[]? GetTypeMappings(this CodeTypeDeclaration type, IList<HbmMapping> mappings, CodeNamespace defaultNamespace)
    {
        return type.Name.GetTypeMappings(mappings, defaultNamespace.Name);
    }

    /// <summary>
    /// Same lookup as above, with propertyRef passed through to the string overload.
    /// </summary>
    public static ITypeMapping[]? GetTypeMappings(this CodeTypeDeclaration type, string propertyRef, IList<HbmMapping> mappings, CodeNamespace defaultNamespace)
    {
        return type.Name.GetTypeMappings(propertyRef, mappings, defaultNamespace.Name);
    }

    /// <summary>
    /// Reads the namespace stored by SetNamespace, which must have run first, since GetLongName,
    /// GetRelativeName, GetBaseTypes and AddExternalInterfaces all call this and use its Name.
    /// </summary>
    public static CodeNamespace GetNamespace(this CodeTypeDeclaration type)
    {
        return (CodeNamespace)type.UserData["Namespace"];
    }

    public static void SetNamespace(this CodeTypeDeclaration type, CodeNamespace codeNamespace)
    {
        type.UserData["Namespace"] = codeNamespace;
    }

    /// <summary>
    /// Returns the value the setter below stored under "ContextInterfaceFullName", cast to string.
    /// </summary>
    public static string GetContextInterfaceFullName(this CodeTypeDeclaration codeTypeDeclaration)
    {
        return (string)codeTypeDeclaration.UserData["ContextInterfaceFullName"];
    }

    public static void SetContextInterfaceFullName(this CodeTypeDeclaration codeTypeDeclaration, string contextInterfaceFullName)
    {
        codeTypeDeclaration.UserData["ContextInterfaceFullName"] = contextInterfaceFullName;
    }

    public static string GetShortName(this CodeTypeDeclaration codeTypeDeclaration)
    {
        return codeTypeDeclaration.Name;
    }

    /// <summary>
    /// Example: type Order in namespace Shop.Model gives "Shop.Model.Order".
    /// </summary>
    public static string GetLongName(this CodeTypeDeclaration codeTypeDeclaration)
    {
        return $"{codeTypeDeclaration.GetNamespace().Name}.{codeTypeDeclaration.Name}";
    }

    /// <summary>
    /// Namespaces are compared by name, not by object, so two CodeNamespace instances with the same
    /// name count as one; the short name is used then, and the qualified name otherwise.
    /// </summary>
    public static string GetRelativeName(this CodeTypeDeclaration codeTypeDeclaration, CodeNamespace relativeNamespace)
    {
        return codeTypeDeclaration.GetNamespace().Name == relativeNamespace.Name
            ? codeTypeDeclaration.GetShortName()
            : codeTypeDeclaration.GetLongName();
    }

    /// <summary>
    /// Walks base types depth first: each base found in the compile unit is yielded, followed at
    /// once by its own bases. References that match no declaration in the unit, such as framework
    /// types, are skipped along with their ancestry. A type reachable along two paths is yielded
    /// once per path. Evaluation is lazy, so the unit is searched only as the caller enumerates.
    /// </summary>
    internal static IEnumerable<CodeTypeDeclaration> GetBaseTypes(this CodeTypeDeclaration type, CodeCompileUnit unit)
    {
        foreach (CodeTypeReference baseTypeReference in type.BaseTypes)
        {
            var baseType = type.GetBaseType(baseTypeReference, unit);

            if (baseType != null)
            {
                yield return baseType;

                foreach (var nestedBaseType in baseType.GetBaseTypes(unit))
                {
                    yield return nestedBaseType;
                }
            }
        }
    }

    /// <summary>
    /// Resolves one base type reference to a declaration in the same compile unit by namespace name
    /// and type name, or returns null.
    /// </summary>
    private static CodeTypeDeclaration? GetBaseType(this CodeTypeDeclaration type, CodeTypeReference baseTypeReference, CodeCompileUnit unit)
    {
        // The reference string is split into a namespace part and a type name; a missing namespace
        // part comes back as null and is handled on the next line.
        var (namespaceName, name) = baseTypeReference.BaseType;

        // An unqualified base name is assumed to live in the deriving type's namespace.
        namespaceName ??= type.GetNamespace().Name;

        // Only the first namespace with a matching name is searched; a later namespace block with
        // the same name is ignored.
        var ns = unit.Namespaces
            .OfType<CodeNamespace>()
            .FirstOrDefault(n => n.Name == namespaceName);

        if (ns == null)
        {
            return null;
        }

        var baseType = ns.Types
            .OfType<CodeTypeDeclaration>()
            .FirstOrDefault(t => t.Name == name);

        return baseType;
    }

    /// <summary>
    /// Adds a property whose class and interface types are given ready-made; the overload further
    /// down derives them from a mapping type instead. The interface side is handled even when type
    /// is null. The class side is skipped for a null type and reused when FindProperty recognises
    /// it by name or field tag.
    /// </summary>
    internal static CodeMemberProperty? AddProperty(
        this CodeTypeDeclaration? type,
        IEntityMapping entityMapping,
        CodeNamespace codeNamespace,
        CodeTypeDeclaration interfaceType,
        CodeNamespace interfaceNamespace,
        string propertyName,
        string? classPropertyType,
        string fieldName,
        string? interfacePropertyType,
        string resources,
        IDictionary<string, MetaAttribute>? mappedMetadata,
        CodeContext state)
    {
        // The interface exposes interfacePropertyType when there is one, and the class type
        // otherwise; this same name is matched against the implemented interfaces.
        var typeName = interfacePropertyType ?? classPropertyType!;

        // When a listed interface already declares the property with this type, that interface
        // supplies it and nothing is added to interfaceType; a match in name only sets hideMember,
        // so the redeclaration is marked new.
        var (privateImplementation, hideMember) = FindPrivateImplementation(codeNamespace.Name, propertyName, typeName, mappedMetadata, state);
        if (privateImplementation == null)
        {
            interfaceType.AddPropertyDeclaration(propertyName, typeName, hideMember).AddComments(resources, state, type?.Name);
        }

        if (type == null)
        {
            return null;
        }

        // Returning early keeps repeated calls from adding a second field, property or indexer
        // branch.
        var codeMemberProperty = type.FindProperty(propertyName, fieldName);
        if (codeMemberProperty != null)
        {
            return codeMemberProperty;
        }

        codeMemberProperty = type.AddPropertyDefinition(interfaceType, privateImplementation, interfaceNamespace, codeNamespace, propertyName, fieldName, classPropertyType!, interfacePropertyType, state, out var interfaceTypeReference);
        codeMemberProperty.AddDisplayNameAttribute(codeNamespace, type, resources, state);

        // Tags the property with its field name so later FindProperty calls by field find it.
        RegisterProperty(codeMemberProperty, fieldName);

        if (entityMapping != null)
        {
            type.AddIndexer(entityMapping, propertyName, classPropertyType!, interfacePropertyType, interfaceTypeReference);
        }

        return codeMemberProperty;
    }

    /// <summary>
    /// Reads the "implements" meta attribute of the mapped element and, for each listed interface,
    /// adds it as a base of interfaceType and makes sure a declaration for it exists in the compile
    /// unit. Unqualified names are logged as a warning and placed in interfaceType's namespace. A
    /// missing namespace is created. A missing interface is created and marked external, and its
    /// properties are copied from a matching external or source type when one is found.
    /// </summary>
    public static void AddExternalInterfaces(this CodeTypeDeclaration interfaceType, IDecoratable composite, CodeContext state)
    {
        if (!composite.MappedMetaData.TryGetValue("implements", out var metaAttribute))
        {
            return;
        }

        var addingNamespace = interfaceType.GetNamespace();

        foreach (var value in metaAttribute.Values)
        {
            // Copied so the qualified name can replace it without touching the loop variable.
            var innerValue = value;

            var (namespaceName, interfaceName) = innerValue;

            if (namespaceName == null)
            {
                state.GeneratorExecutionContext
                    ?.LogWarning($"No namespace specified for the interface \"{innerValue}\". The actual namespace \"{addingNamespace.Name}\" will be used.", Warning.CodeGeneration);

                namespaceName = addingNamespace.Name;
                innerValue = $"{namespaceName}.{interfaceName}";
            }

            // The base reference uses the qualified name, so the generated interface inherits from
            // it whatever namespace the interface lands in.
            interfaceType.BaseTypes.Add(new CodeTypeReference(innerValue));

            // SingleOrDefault expects at most one namespace of this name in the unit, and below,
            // at most one interface of this name in that namespace.
            var ns = state.CompileUnit.Namespaces
                .OfType<CodeNamespace>()
                .SingleOrDefault(n => n.Name == namespaceName);

            if (ns == null)
            {
                ns = new CodeNamespace(namespaceName);
                state.CompileUnit.Namespaces.Add(ns);
            }

            var type = ns.Types
                .OfType<CodeTypeDeclaration>()
                .SingleOrDefault(t => t.IsInterface && t.Name == interfaceName);

            // Only a newly created declaration is given properties; an existing one is left as it
            // is.
            if (type == null)
            {
                type = state.CreateTypeDeclaration(ns, interfaceName);
                type.IsInterface = true;
                type.AddExternalAttribute();

                var externalType = state.FindExternalOrSourceType(innerValue);
                if (externalType != null)
                {
                    foreach (var property in externalType.Properties.Values)
                    {
                        type.AddPropertyDeclaration(property.Name, property.ReturnType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one property's branch to the single string-keyed indexer of type, creating the indexer
    /// on first use. The getter and setter each end with a fallback statement, and every property
    /// inserts its check just before that statement. After properties A then B, the getter reads:
    /// if name == "A" return A; if name == "B" return B; fallback. For an overriding indexer the
    /// fallback forwards to base[name]; otherwise it throws ArgumentOutOfRangeException naming the
    /// argument.
    /// </summary>
    private static void AddIndexer(this CodeTypeDeclaration type, IEntityMapping entityMapping, string propertyName, string classPropertyType, string? interfacePropertyType, CodeTypeReference interfaceTypeReference, bool setter = true)
    {
        // Any other mapping gets an overriding indexer; only an HbmClass, or an HbmSubclass with
        // no extends, declares it fresh as plain public.
        var attributesIndexer = MemberAttributes.Public | MemberAttributes.Override;

        if (entityMapping is HbmClass)
        {
            attributesIndexer = MemberAttributes.Public;
        }
        else
        {
            if (entityMapping is HbmSubclass { extends: null })
            {
                attributesIndexer = MemberAttributes.Public;
            }
        }

        // Renames the indexer's metadata name so it does not clash with a mapped property called
        // Item.
        var indexerName = new CodeAttributeDeclaration("System.Runtime.CompilerServices.IndexerName", new CodeAttributeArgument(new CodePrimitiveExpression("__Item")));

        // Matching on name plus a parameter keeps an ordinary property named Item from being taken
        // for the indexer.
        var indexer = type.Members
            .OfType<CodeMemberProperty>()
            .SingleOrDefault(m => m.Name == "Item" && m.Parameters.Count > 0);

        if (indexer == null)
        {
            indexer = new CodeMemberProperty {
                Attributes = attributesIndexer,
                Name = "Item",
                HasGet = true,
                HasSet = true,
                Type = new CodeTypeReference(typeof(object))
            };

            indexer.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(string)), "name"));
            // An override takes the name of the indexer it overrides; C# forbids the attribute there.
            if (!attributesIndexer.HasFlag(MemberAttributes.Override))
            {
                indexer.CustomAttributes.Add(indexerName);
            }
            type.Members.Add(indexer);

            var throwStatement = new CodeThrowExceptionStatement(
                new CodeObjectCreateExpression(
                    typeof(ArgumentOutOfRangeException),
                    new CodePrimitiveExpression("name"),
                    new CodeArgumentReferenceExpression("name")));

            if (attributesIndexer.HasFlag(MemberAttributes.Override))
            {
                indexer.GetStatements.Add(
                    new CodeMethodReturnStatement(
                        new CodeIndexerExpression(
                            new CodeBaseReferenceExpression(),
                            new CodeArgumentReferenceExpression("name"))));

                // The setter gets its fallback even when this property has no setter, since the
                // properties added later insert their checks before it.
                indexer.SetStatements.Add(
                    new CodeAssignStatement(
                        new CodeIndexerExpression(
                            new CodeBaseReferenceExpression(),
                            new CodeArgumentReferenceExpression("name")),
                        new CodePropertySetValueReferenceExpression()));
            }
            else
            {
                indexer.GetStatements.Add(throwStatement);
                indexer.SetStatements.Add(throwStatement);
            }
        }

        // Reads go through a cast to the interface reference, so a property implemented explicitly
        // or privately is still reached.
        indexer.GetStatements.Insert(indexer.GetStatements.Count - 1,
                new CodeConditionStatement(
                    new CodeBinaryOperatorExpression(
                        new CodeArgumentReferenceExpression("name"),
                        CodeBinaryOperatorType.ValueEquality,
                        new CodePrimitiveExpression(propertyName)),
                    new CodeStatement[] {
                        new CodeMethodReturnStatement(
                            new CodePropertyReferenceExpression(
                                new CodeCastExpression(
                                    interfaceTypeReference,
                                    new CodeThisReferenceExpression()),
                                propertyName))
                    }));

        // Skipped when the property has no setter; the fallback then answers writes to this name
        // as well.
        if (setter)
        {
            CodeStatement assignExpression;

            var potentialInterfacePropertyType = (interfacePropertyType ?? classPropertyType);

            // For collection properties, the boxed value is cast to the interface collection type
            // and assigned through the interface, whose explicit setter converts it to the class
            // collection.
            if (potentialInterfacePropertyType.StartsWith("IEnumerable"))
            {
                assignExpression = new CodeAssignStatement(
                        new CodePropertyReferenceExpression(
                            new CodeCastExpression(
                                interfaceTypeReference,
                                new CodeThisReferenceExpression()),
                            propertyName),
                        new CodeCastExpression(
                            new CodeTypeReference(potentialInterfacePropertyType),
                            new CodePropertySetValueReferenceExpression()));
            }
            else
            {
                // Only the nullable mark is removed, so "Int32?" is compared as "Int32";
                // lower-case aliases such as "int" do not match the list below.
                var classPropertyTypeSimple = classPropertyType.Replace("?", ""); // byte? -> byte

                // For these narrower types the value is unboxed to the interface type and then
                // converted to the class type inside checked, so an out-of-range value throws
                // rather than wrapping. For example, an Int16 property given a boxed Int32 of
                // 70000 throws OverflowException.
                if (classPropertyTypeSimple == "Byte"
                    || classPropertyTypeSimple == "Int16"
                    || classPropertyTypeSimple == "Int32"
                    || classPropertyTypeSimple == "Single")
                {
                    assignExpression = new CodeSnippetStatement($@"                    checked
                    {{
                        this.{propertyName} = ({classPropertyType})({interfacePropertyType})value;
                    }}");
                }
                else
                {
                    // Other types are cast directly from object to the class type and assigned to
                    // the public property.
                    assignExpression = new CodeAssignStatement(
                        new CodePropertyReferenceExpression(
                            new CodeThisReferenceExpression(),
                            propertyName),
                        new CodeCastExpression(classPropertyType, new CodePropertySetValueReferenceExpression()));
                }
            }

            // Both the assignment and the return go into the matched branch, so a matching name
            // stops before the fallback runs.
            indexer.SetStatements.Insert(indexer.SetStatements.Count - 1,
                    new CodeConditionStatement(
                        new CodeBinaryOperatorExpression(
                            new CodeArgumentReferenceExpression("name"),
                            CodeBinaryOperatorType.ValueEquality,
                            new CodePrimitiveExpression(propertyName)),
                        assignExpression,
                        new CodeMethodReturnStatement()));
        }
    }

    /// <summary>
    /// Adds a column-mapped property, deriving its CLR types from the mapped type name and details.
    /// The steps mirror the overload above: interface declaration, early exit for a null type or an
    /// already known property, field and property, then an optional field initialiser from the
    /// default value. After that come the display name, field and column tags, validation
    /// attributes and the indexer branch. A match by name, field or column returns the existing
    /// property, so repeated columns do not duplicate members.
    /// </summary>
    internal static CodeMemberProperty? AddProperty(
        this CodeTypeDeclaration? type,
        IEntityMapping entityMapping,
        CodeTypeDeclaration interfaceType,
        CodeNamespace interfaceNamespace,
        CodeNamespace codeNamespace,
        string propertyName,
        string propertyType,
        string? defaultValue,
        string? columnName,
        string sqltype,
        string? length,
        bool columnNotNull,
        string resources,
        CodeContext state,
        bool mapped = true,
        string? formula = null,
        bool required = false,
        string? precision = null,
        string? scale = null,
        string? defaultValueSql = null,
        bool? fixedLength = null,
        bool? unicode = null,
        HbmTimezoneType? timezone = null,
        HbmAccuracyType? accuracy = null,
        bool rowversion = false,
        HbmDetails[]? details = null,
        bool propertyNotNull = false,
        int? minValue = null,
        int? maxValue = null,
        CodeTypeDeclaration? ownerType = null,
        IDictionary<string, MetaAttribute>? mappedMetadata = null)
    {
        // A blank or non-numeric length is treated as 2000, and that length feeds the validation
        // attributes.
        if (string.IsNullOrWhiteSpace(length))
        {
            length = "2000";
        }

        if (!int.TryParse(length, out var columnLength))
        {
            columnLength = 2000;
        }

        // From here classPropertyType is passed on as the interface-side type and
        // notNullPropertyType as the class-side type; when the first is null, both sides use the
        // second.
        var (classPropertyType, notNullPropertyType, dataType, isNullable, _) = DataTypeExtension.GetPropertyType(propertyType, details, state);

        // Unless the caller forces non-null, a type that can be nullable gets "?" on both sides,
        // so "int" becomes "int?".
        if (!propertyNotNull)
        {
            if (isNullable)
            {
                notNullPropertyType += "?";

                if (classPropertyType != null)
                {
                    classPropertyType += "?";
                }
            }
        }

        // Names pass through the formatter before they form the field name and tags, so later
        // lookups compare formatted names.
        var formatter = new Metadata.TextFormatter.UnformattedTextFormatter();
        columnName = formatter.FormatText(columnName);
        propertyName = formatter.FormatText(propertyName);

        // Example: property Price gets the field "_Price".
        var fieldName = "_" + propertyName;
        var typeName = classPropertyType ?? notNullPropertyType;

        var (privateImplementation, hideMember) = FindPrivateImplementation(codeNamespace.Name, propertyName, typeName, mappedMetadata, state);
        // Handle types get no setter, neither on the interface nor in the indexer.
        var hasSetter = !notNullPropertyType.IsHandleType();
        if (privateImplementation == null)
        {
            interfaceType.AddPropertyDeclaration(propertyName, typeName, hideMember, hasSetter).AddComments(resources, state, type?.Name);
        }

        if (type == null)
        {
            return null;
        }

        var codeMemberProperty = type.FindProperty(propertyName, fieldName, columnName);
        if (codeMemberProperty != null)
        {
            return codeMemberProperty;
        }

        codeMemberProperty = type.AddPropertyDefinition(interfaceType, privateImplementation, interfaceNamespace, codeNamespace, propertyName, fieldName, notNullPropertyType, classPropertyType, state, out var interfaceTypeReference);

        // A formula or SQL default means the database supplies the value, so no C# initialiser is
        // written; otherwise a non-blank default becomes the backing field's initialiser.
        if (string.IsNullOrWhiteSpace(formula) && string.IsNullOrWhiteSpace(defaultValueSql) && !string.IsNullOrWhiteSpace(defaultValue))
        {
            var columnDefault = defaultValue;

            // Text is quoted into a string literal. Date, time and Guid values are wrapped in
            // parse or constructor calls unless the text already names the type, and other types
            // are used verbatim.
            if (dataType == DataType.Text)
            {
                columnDefault = defaultValue.Quote();
            }
            else if (dataType == DataType.DateTime)
            {
                if (!defaultValue.Contains("DateTime"))
                {
                    columnDefault = $"DateTime.SpecifyKind(DateTime.Parse(\"{defaultValue}\", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc)";
                }
            }
            else if (dataType == DataType.Date)
            {
                if (!defaultValue.Contains("DateTime"))
                {
                    columnDefault = $"DateTime.SpecifyKind(DateTime.Parse(\"{defaultValue}\", System.Globalization.CultureInfo.InvariantCulture).Date, DateTimeKind.Utc).Date";
                }
            }
            else if (dataType == DataType.Datetimeoffset)
            {
                if (!defaultValue.Contains("DateTime"))
                {
                    columnDefault = $"DateTime.Parse(\"{defaultValue}\", System.Globalization.CultureInfo.InvariantCulture)";
                }
            }
            else if (dataType == DataType.TimeOfDay)
            {
                if (!defaultValue.Contains("TimeSpan"))
                {
                    columnDefault = $"TimeSpan.Parse(\"{defaultValue}\", System.Globalization.CultureInfo.InvariantCulture)";
                }
            }
            else if (dataType == DataType.Guid)
            {
                if (!defaultValue.Contains("Guid"))
                {
                    columnDefault = $"new Guid(\"{defaultValue}\")";
                }
            }

            // The cast makes the literal fit the field type; a default "5" on an int? field
            // becomes "(int?)5".
            columnDefault = $"({notNullPropertyType}){columnDefault}";

            // The field just added by AddPropertyDefinition is found by name to receive the
            // initialiser.
            type.Members
                .OfType<CodeMemberField>()
                .First(f => f.Name == fieldName)
                .InitExpression = new CodeSnippetExpression(columnDefault);
        }

        codeMemberProperty.AddDisplayNameAttribute(codeNamespace, type, resources, state);
        // The column tag lets a later call for the same column find this property even under
        // another property name.
        RegisterProperty(codeMemberProperty, fieldName, columnName);
        codeMemberProperty.AddValidationAttributes(mapped, required, dataType, columnLength, minValue, maxValue, resources, state, type.Name);
        type.AddIndexer(entityMapping, propertyName, notNullPropertyType, classPropertyType, interfaceTypeReference, hasSetter);

        return codeMemberProperty;
    }

    /// <summary>
    /// Adds a property to an interface declaration, unless one with this name exists, in which case
    /// that one is returned unchanged.
    /// </summary>
    internal static CodeMemberProperty AddPropertyDeclaration(this CodeTypeDeclaration interfaceType, string propertyName, string propertyType, bool hideMember = false, bool setter = true)
    {
        var codeMemberProperty = interfaceType.FindProperty(propertyName);
        if (codeMemberProperty != null)
        {
            return codeMemberProperty;
        }

        var attributes = MemberAttributes.Public;

        // hideMember comes from FindPrivateImplementation when an implemented interface has this
        // name with another type; new hides the inherited member.
        if (hideMember)
        {
            attributes = MemberAttributes.Public | MemberAttributes.New;
        }

        codeMemberProperty = new CodeMemberProperty {
            Name = propertyName,
            Type = new CodeTypeReference(propertyType),
            Attributes = attributes
        };
        // The placeholder statement only marks the get accessor as present, since HasGet is true
        // once statements exist.
        codeMemberProperty.GetStatements.Add(new CodeExpression());

        if (setter)
        {
            codeMemberProperty.SetStatements.Add(new CodeExpression());
        }

        interfaceType.Members.Add(codeMemberProperty);

        codeMemberProperty.SetDeclaredInterfaceType(interfaceType);

        return codeMemberProperty;
    }

    /// <summary>
    /// Adds a private field and a public property that reads and writes it, and works out the
    /// interface reference that AddIndexer casts through. When interfacePropertyType is given, it
    /// also adds an explicit implementation of the interface property that converts between the two
    /// types.
    /// </summary>
    private static CodeMemberProperty AddPropertyDefinition(this CodeTypeDeclaration type, CodeTypeDeclaration interfaceType, string? privateImplementation, CodeNamespace interfaceNamespace, CodeNamespace codeNamespace, string propertyName, string fieldName, string classPropertyType, string? interfacePropertyType, CodeContext state, out CodeTypeReference interfaceTypeReference)
    {
        var codeMemberField = new CodeMemberField
        {
            Name = fieldName,
            Type = new CodeTypeReference(classPropertyType),
            Attributes = MemberAttributes.Private
        };

        type.Members.Add(codeMemberField);

        var codeMemberProperty = new CodeMemberProperty
        {
            Name = propertyName,
            Type = new CodeTypeReference(classPropertyType),
            Attributes = MemberAttributes.Public
        };

        codeMemberProperty.GetStatements.Add(new CodeMethodReturnStatement(
            new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), codeMemberField.Name)));
        codeMemberProperty.SetStatements.Add(new CodeAssignStatement(
            new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), codeMemberField.Name), new CodePropertySetValueReferenceExpression()));

        type.Members.Add(codeMemberProperty);

        // A private implementation means the property comes from an implemented interface; the
        // declaring interface is searched in interfaceType and then its bases, and the first match
        // wins.
        if (privateImplementation != null)
        {
            interfaceTypeReference = new CodeTypeReference(privateImplementation);

            var actualInterfaceType = new[] { interfaceType }.Concat(interfaceType.GetBaseTypes(state.CompileUnit))
                                                 .FirstOrDefault(t => t.Members.OfType<CodeMemberProperty>().Any(p => p.Name == propertyName));

            if (actualInterfaceType != null)
            {
                codeMemberProperty.SetDeclaredInterfaceType(actualInterfaceType);
            }
        }
        else
        {
            var interfaceTypeFullName = interfaceType.Name;

            if (codeNamespace.Name != interfaceNamespace.Name
                || interfaceType.Name != $"I{type.Name}" && type.BaseTypes.OfType<CodeTypeReference>().Any(c => c.BaseType == interfaceType.Name || c.BaseType == $"{interfaceNamespace.Name}.{interfaceType.Name}"))
            {
                interfaceTypeFullName = $"{interfaceNamespace.Name}.{interfaceType.Name}";
                codeMemberProperty.SetDeclaredInterfaceType(interfaceType);
            }

            interfaceTypeReference = new CodeTypeReference(interfaceTypeFullName);
        }

        if (interfacePropertyType != null)
        {
            var interfacePropertyImpl = new CodeMemberProperty
            {
                Name = propertyName,
                Type = new CodeTypeReference(interfacePropertyType),
                Attributes = MemberAttributes.Public,
                PrivateImplementationType = interfaceTypeReference
            };

            // For collections, the getter returns the class collection, and the setter keeps null
            // as null and otherwise rebuilds a set of the element type.
            if (interfacePropertyType.StartsWith("IEnumerable"))
            {
                interfacePropertyImpl.GetStatements.Add(new CodeSnippetExpression("return this." + codeMemberProperty.Name));

                // Example: "ICollection<OrderLine>" reduces to "OrderLine", used in
                // value.Cast<OrderLine>().ToHashSet().
                var classPropertyTypeSimple = classPropertyType.Replace("ICollection<", "").Replace(">", "");

                interfacePropertyImpl.SetStatements.Add(new CodeConditionStatement(
                        new CodeBinaryOperatorExpression(
                            new CodePropertySetValueReferenceExpression(),
                            CodeBinaryOperatorType.ValueEquality,
                            new CodePrimitiveExpression(null)),
                            new CodeStatement[] { new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), codeMemberProperty.Name ?? ""), new CodePrimitiveExpression(null)) },
                            new CodeStatement[] { new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), codeMemberProperty.Name ?? ""), new CodeSnippetExpression("value.Cast<" + classPropertyTypeSimple + ">().ToHashSet()")) }));
            }
            else
            {
                interfacePropertyImpl.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), codeMemberProperty.Name)));

                // Same narrowing rule as in AddIndexer: these four types convert under checked, so
                // an overflow throws.
                var classPropertyTypeSimple = classPropertyType.Replace("?", "");  // byte? -> byte

                if (classPropertyTypeSimple == "Byte"
                    || classPropertyTypeSimple == "Int16"
                    || classPropertyTypeSimple == "Int32"
                    || classPropertyTypeSimple == "Single")
                {
                    interfacePropertyImpl.SetStatements.Add(new CodeSnippetStatement($@"                checked
                {{
                    this.{codeMemberProperty.Name} = ({classPropertyType})value;
                }}"));
                }
                else
                {
                    interfacePropertyImpl.SetStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), codeMemberProperty.Name), new CodeCastExpression(classPropertyType, new CodePropertySetValueReferenceExpression())));
                }
            }

            type.Members.Add(interfacePropertyImpl);
        }

        return codeMemberProperty;
    }

    /// <summary>
    /// Decides whether the property comes from an interface listed in "implements" metadata. For
    /// each listed name, qualified against namespaceName, source types are checked before external
    /// types, and the first one that declares the property decides. A matching type name gives
    /// (interface name, false); a different type gives (null, true), so the redeclaration hides the
    /// inherited one. Returns (null, false) when there is no metadata, no generator context, no
    /// "implements" entry or no match.
    /// </summary>
    private static (string?, bool) FindPrivateImplementation(string namespaceName, string propertyName, string propertyType, IDictionary<string, MetaAttribute>? mappedMetadata, CodeContext state)
    {
        if (mappedMetadata == null)
        {
            return (null, false);
        }

        // Without a generator context, source and external types cannot be looked up, so the
        // property is declared normally.
        if (state == null || state.GeneratorExecutionContext == null)
        {
            return (null, false);
        }

        if (!mappedMetadata.TryGetValue("implements", out var metaAttribute))
        {
            return (null, false);
        }

        foreach (var value in metaAttribute.Values)
        {
            var interfaceFullName = GetInterfaceFullName(namespaceName, value);

            var sourceType = state.FindSourceType(interfaceFullName);
            var sourceTypeProperty = sourceType?.FindProperty(propertyName);

            if (sourceTypeProperty != null)
            {
                // Type names are compared with CSharpTypeNameComparer rather than plain string
                // equality.
                if (CSharpTypeNameComparer.Default.Equals(sourceTypeProperty.ReturnType, propertyType))
                {
                    return (interfaceFullName, false);
                }

                return (null, true);
            }

            var externalType = state.FindExternalType(interfaceFullName);
            var externalTypeProperty = externalType?.FindProperty(propertyName);

            if (externalTypeProperty != null)
            {
                if (CSharpTypeNameComparer.Default.Equals(externalTypeProperty.ReturnType, propertyType))
                {
                    return (interfaceFullName, false);
                }

                return (null, true);
            }
        }

        return (null, false);
    }

    /// <summary>
    /// Tries three keys in order, each only when non-blank: a parameterless property with that
    /// name, then a property tagged with fieldName, then one whose column set contains columnName.
    /// The first hit wins.
    /// </summary>
    internal static CodeMemberProperty? FindProperty(this CodeTypeDeclaration type, string? propertyName, string? fieldName = null, string? columnName = null)
    {
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
            var codePropertyByName = type.Members
                .OfType<CodeMemberProperty>()
                .FirstOrDefault(p => p.Name == propertyName && p.Parameters.Count == 0);
            if (codePropertyByName != null)
            {
                return codePropertyByName;
            }
        }

        if (!string.IsNullOrWhiteSpace(fieldName))
        {
            // The "Field" tag is written by RegisterProperty; a property without the tag fails the
            // pattern and is passed over.
            var codePropertyByField = type.Members
               .OfType<CodeMemberProperty>()
               .FirstOrDefault(p => p.UserData["Field"] is string codePropertyField && codePropertyField == fieldName);
            if (codePropertyByField != null)
            {
                return codePropertyByField;
            }
        }

        if (!string.IsNullOrWhiteSpace(columnName))
        {
            var codePropertyByColumn = type.Members
               .OfType<CodeMemberProperty>()
               .FirstOrDefault(p => p.UserData["Column"] is HashSet<string> columnNames && columnNames.Contains(columnName));
            if (codePropertyByColumn != null)
            {
                return codePropertyByColumn;
            }
        }

        return null;
    }

    /// <summary>
    /// Writes the tags FindProperty reads; the column entry is a set, so one property can carry
    /// several column names.
    /// </summary>
    private static void RegisterProperty(CodeMemberProperty memberProperty, string fieldName, string? columnName = null)
    {
        memberProperty.UserData["Field"] = fieldName;

        if (columnName != null)
        {
            if (memberProperty.UserData["Column"] is HashSet<string> codeMemberPropertyColumn)
            {
                codeMemberPropertyColumn.Add(columnName);
            }
            else
            {
                memberProperty.UserData["Column"] = new HashSet<string> { columnName };
            }
        }
    }
}
