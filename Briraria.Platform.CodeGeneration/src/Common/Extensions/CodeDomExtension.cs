using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.CodeGeneration.Common.Extensions
{
    /// <summary>
    /// CodeDOM helpers shared by the entity, resolver and filter generators.
    /// </summary>
    public static class CodeDomExtension
    {
        /// <summary>
        /// Adds a public property with a private backing field named "_" + name. The setter
        /// stores the value first and then runs the statements that
        /// <paramref name="setStatements"/> adds.
        /// </summary>
        public static CodeMemberProperty AddSimpleProperty(this CodeTypeDeclaration type, CodeTypeReference propertyType, string name, Action<CodeStatementCollection> setStatements = null)
        {
            var field = new CodeMemberField
            {
                Attributes = MemberAttributes.Private,
                Name = "_" + name,
                Type = propertyType
            };
            type.Members.Add(field);

            var fieldReference = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name);
            var property = new CodeMemberProperty
            {
                Attributes = MemberAttributes.Public | MemberAttributes.Final,
                Name = name,
                Type = propertyType
            };
            property.GetStatements.Add(new CodeMethodReturnStatement(fieldReference));
            property.SetStatements.Add(new CodeAssignStatement(fieldReference, new CodePropertySetValueReferenceExpression()));
            setStatements?.Invoke(property.SetStatements);
            type.Members.Add(property);

            return property;
        }

        /// <summary>
        /// The C# text of an expression, e.g. "new KeyRecord&lt;Int32&gt;(entity.Id)".
        /// </summary>
        public static string GetCode(this CodeExpression expression)
        {
            var provider = CodeDomProvider.CreateProvider("CSharp");
            using (var writer = new StringWriter())
            {
                provider.GenerateCodeFromExpression(expression, writer, new CodeGeneratorOptions());
                return writer.ToString();
            }
        }

        /// <summary>
        /// Marks the property with the interface that declares the entity property it stands for
        /// (a base entity or an extension may declare it rather than
        /// <paramref name="owner"/>), e.g. [PropertyOwner(typeof(Shop.Model.IOrder))].
        /// </summary>
        public static void AddEFPropertyOwnerAttribute(this CodeMemberProperty property, EntityBasePropertyInfo propertyInfo, ITypeWithPropertiesAdapter owner)
        {
            var attribute = new CodeAttributeDeclaration(new CodeTypeReference("PropertyOwner"));
            attribute.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression(propertyInfo.CSInterfaceFullName)));
            property.CustomAttributes.Add(attribute);
        }

        /// <summary>
        /// IEnumerable&lt;type&gt;.
        /// </summary>
        public static CodeTypeReference AsEnumerableType(this CodeTypeReference type)
        {
            return new CodeTypeReference("IEnumerable", type);
        }

        /// <summary>
        /// IQueryable&lt;type&gt;.
        /// </summary>
        public static CodeTypeReference AsQueryableType(this CodeTypeReference type)
        {
            return new CodeTypeReference("IQueryable", type);
        }

        /// <summary>
        /// KeyRecord with the given key types as type arguments, in their order, each as the entity
        /// interfaces expose it (an Int32 key as Int64, see DataTypeExtension.GetPropertyType), e.g.
        /// KeyRecord&lt;Int64, String&gt;.
        /// </summary>
        public static CodeTypeReference GetKeyRecordTypeReference(this IEnumerable<string> types)
        {
            return new CodeTypeReference("KeyRecord", types.Select(t => new CodeTypeReference(t switch { "Byte" or "Int16" or "Int32" => "Int64", "Single" => "Double", _ => t })).ToArray());
        }

        /// <summary>
        /// KeyRecord of a single key type.
        /// </summary>
        public static CodeTypeReference GetKeyRecordTypeReference(this string type)
        {
            return new[] { type }.GetKeyRecordTypeReference();
        }

        /// <summary>
        /// KeyRecord of the entity's primary key property types, in mapping order (the order
        /// that GetPrimaryKeyRecord uses).
        /// </summary>
        public static CodeTypeReference GetKeyRecordTypeReference(this IEntityMapping entity, IList<HbmMapping> mappings, string defaultNamespace)
        {
            return GetKeyProperties(entity, mappings, defaultNamespace)
                .Select(p => p.Type.name.GetPropertyType().PropertyCType)
                .GetKeyRecordTypeReference();
        }

        /// <summary>
        /// The condition that a key record of the entity's primary key matches an entity, e.g.
        /// "pk.Item1 == entity.Id &amp;&amp; pk.Item2 == entity.Code", with the ItemN in the order of
        /// <see cref="GetKeyRecordTypeReference(IEntityMapping, IList{HbmMapping}, string)"/>.
        /// </summary>
        public static string GenerateCsPrimaryKeyAndEntityDynamicExpressions(this IEntityMapping entity, IList<HbmMapping> mappings, string defaultNamespace, string pkVariable, string entityVariable)
        {
            return string.Join(" && ", GetKeyProperties(entity, mappings, defaultNamespace)
                .Select((p, index) => $"{pkVariable}.Item{index + 1} == {entityVariable}.{p.Name}"));
        }

        /// <summary>
        /// A SelectMany result selector that pairs each key record (Left) with its attached item
        /// (Right), e.g. " (keyRecord, attached) =&gt; new JoinResult&lt;KeyRecord&lt;Int32&gt;, IOrder&gt;() { Left = keyRecord, Right = attached }".
        /// </summary>
        public static string CreateJoinResultInSelectMany(this CodeTypeReference keyRecordType, string interfaceJoinMember, string keyRecordVariable = "keyRecord", string attachedVariable = "attached")
        {
            var joinResultType = new CodeTypeReference("JoinResult", keyRecordType, new CodeTypeReference(interfaceJoinMember));
            var createJoinResultCode = new CodeObjectCreateExpression(joinResultType).GetCode();
            return $" ({keyRecordVariable}, {attachedVariable}) => {createJoinResultCode} {{ Left = {keyRecordVariable}, Right = {attachedVariable} }}";
        }

        private static IEnumerable<IProperty> GetKeyProperties(IEntityMapping entity, IList<HbmMapping> mappings, string defaultNamespace)
        {
            return entity.Name.GetTypeMappings(mappings, defaultNamespace).Cast<IProperty>();
        }
    }
}
