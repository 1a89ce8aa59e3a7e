/*
 * Generates the CodeDOM class for a many-to-any property: a public class deriving from
 * MutationPolymorphicDataContainer over the owner's full interface name, registered in
 * CodeNamespace as soon as it is created. Generate first adds a private static factory that turns
 * a discriminator value into an Action setting the discriminator on an owner object. It then adds
 * one property per distinct linked entity that participates in mutations. Each property's setter
 * calls the base AddPolymorphicDataContainer with that factory applied to the entity's meta value,
 * and the property carries MutationPolymorphicTargetAttribute holding the same value.
 */
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Mutations;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class MutationPolymorphicDataContainerGenerator
    {
        /// <summary>
        /// Owner of the polymorphic property, passed to ConsiderNamespace so each entity's
        /// container type name is written relative to the owner's namespace.
        /// </summary>
        ITypeWithPropertiesAdapter _ownerType;

        public CodeNamespace CodeNamespace { get; set; }

        public MutationPolymorphicDataContainerGenerator(CodeNamespace codeNamespace, ITypeWithPropertiesAdapter ownerType)
        {
            CodeNamespace = codeNamespace;
            _ownerType = ownerType;
        }

        /// <summary>
        /// Builds base.AddPolymorphicDataContainer(&lt;entity name&gt;,
        /// SetDefaultDiscriminatorValue(&lt;meta value&gt;)), so a generated setter registers its
        /// container along with the action that stamps the matching discriminator.
        /// </summary>
        CodeExpression PolymorphicPropertyContainerToWasSetExpression(EntityAdapter polymorphicEntity, HbmMetaValue metaValue)
        {
            var arguments = new List<CodeExpression>();
            // The entity name goes in as raw source text, and it is also the property's name, so
            // the call refers to the property being set.
            arguments.Add(new CodeSnippetExpression(polymorphicEntity.Name ?? ""));
            // The meta value is pasted verbatim, so it must already be a valid C# literal of the
            // discriminator's type.
            arguments.Add(new CodeSnippetExpression($"{CSMethodNames.MutationPolymorphicDataContainer_SetDefaultDiscriminatorValue}({metaValue.value})"));

            return new CodeMethodInvokeExpression(
                new CodeBaseReferenceExpression(),
                CSMethodNames.MutationEntityData_AddPolymorphicDataContainer,
                arguments.ToArray());
        }

        void AddEntityDataContainerProperty(CodeTypeDeclaration type, EntityAdapter polymorphicEntity, HbmMetaValue metaValue)
        {
            var typeName = CSNames.MutationEntityContainerTypeName(polymorphicEntity).ConsiderNamespace(_ownerType, polymorphicEntity);
            // Property type is the entity's mutation container and its name is the entity name.
            var prop = type.AddSimpleProperty(new CodeTypeReference(typeName), polymorphicEntity.Name);

            // Appended to the setter statements produced by AddSimpleProperty.
            prop.SetStatements.Add(PolymorphicPropertyContainerToWasSetExpression(polymorphicEntity, metaValue));

            var polymorphicTargetAttribute = new CodeAttributeDeclaration(
                new CodeTypeReference(typeof(MutationPolymorphicTargetAttribute)));
            // The attribute gets the same raw meta value as the setter's discriminator call.
            polymorphicTargetAttribute.Arguments.Add(new CodeAttributeArgument(new CodeSnippetExpression(metaValue.value)));
            prop.CustomAttributes.Add(polymorphicTargetAttribute);
        }

        /// <summary>
        /// Emits a private static method that takes a value of the discriminator property's type
        /// and returns an Action over the owner interface, for use by the generated setters.
        /// </summary>
        void AddDefaultValueDiscriminatorValueMethod(CodeTypeDeclaration type, EntityManyToAnyInfo propertyInfo)
        {
            string discriminatorCSType = propertyInfo.DiscriminatorProperty.CSType.Name;
            CodeMemberMethod method = new CodeMemberMethod()
            {
                Name = CSMethodNames.MutationPolymorphicDataContainer_SetDefaultDiscriminatorValue,
                Attributes = MemberAttributes.Private | MemberAttributes.Static,
                ReturnType = new CodeTypeReference("Action<" + propertyInfo.Owner.CSInterfaceFullName + ">")
            };

            CodeParameterDeclarationExpression parameterDeclarationExpression = new CodeParameterDeclarationExpression() { Type = new CodeTypeReference(discriminatorCSType), Name = "discriminatorValue" };
            method.Parameters.Add(parameterDeclarationExpression);

            string entityName = propertyInfo.Owner.CSInterfaceName.ToLower();
            // If the discriminator is declared on another type, the lambda parameter is cast to
            // that type's interface first. For example, owner IOrder with discriminator Kind on
            // Ns.IBase gives "return iorder => ((Ns.IBase)iorder).Kind = discriminatorValue".
            string discriminatorOwner = propertyInfo.Owner == propertyInfo.DiscriminatorProperty.Owner ? entityName : "((" + propertyInfo.DiscriminatorProperty.Owner.CSInterfaceFullName + ")" + entityName + ")";

            // The lambda parameter is the lowercased owner interface name, the same text as
            // entityName.
            method.Statements.Add(new CodeSnippetExpression("return " + propertyInfo.Owner.CSInterfaceName.ToLower() + " => " + discriminatorOwner + "." + propertyInfo.DiscriminatorProperty.Name + " = discriminatorValue"));

            type.Members.Add(method);
        }
        public CodeTypeDeclaration Generate(EntityManyToAnyInfo propertyInfo)
        {
            CodeTypeDeclaration type = new CodeTypeDeclaration()
            {
                IsClass = true,
                TypeAttributes = System.Reflection.TypeAttributes.Public,
                Name = CSNames.MutationPolymorphicContainerTypeName(propertyInfo)
            };

            CodeNamespace.Types.Add(type);
            type.BaseTypes.Add(new CodeTypeReference("MutationPolymorphicDataContainer<" + propertyInfo.Owner.CSInterfaceFullName + ">"));

            AddDefaultValueDiscriminatorValueMethod(type, propertyInfo);

            // An entity may appear several times in LinkedEntitiesInfo. Only its first entry that
            // participates in mutations yields a property, and later meta values for it are
            // ignored, because a second property with the same name would clash.
            HashSet<EntityAdapter> generatedEntities = new HashSet<EntityAdapter>();
            foreach (var item in propertyInfo.LinkedEntitiesInfo.Where(e => e.Item1.ParticipatesInMutations))
            {
                var polymorphicEntity = item.Item1;
                if (!generatedEntities.Contains(polymorphicEntity))
                {
                    AddEntityDataContainerProperty(type, polymorphicEntity, item.Item2);
                    generatedEntities.Add(polymorphicEntity);
                }
            }

            return type;
        }
    }
}
