/*
 * Builds, through CodeDOM, a public class derived from MutationEntityDataContainer that exposes
 * typed data properties, one per mutation action, for an entity type and every type derived from
 * it. Generate creates the class and adds it to the namespace. It then collects the type hierarchy
 * depth-first and asks AddEntityDataProperty for each property. Each property's setter receives a
 * code snippet built from the operation name of its action.
 */
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Mutations;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using System;
using System.CodeDom;
using System.Collections.Generic;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class MutationEntityDataContainerGenerator
    {
        public CodeNamespace CodeNamespace { get; set; }
        public ITypeWithPropertiesAdapter Type { get; set; }

        public MutationEntityDataContainerGenerator(CodeNamespace codeNamespace, ITypeWithPropertiesAdapter type)
        {
            CodeNamespace = codeNamespace;
            Type = type;
        }

        public void Generate()
        {
            CodeTypeDeclaration container = new CodeTypeDeclaration()
            {
                IsClass = true,
                TypeAttributes = System.Reflection.TypeAttributes.Public,
                Name = CSNames.MutationEntityContainerTypeName(Type)
            };
            CodeNamespace.Types.Add(container);
            container.BaseTypes.Add(new CodeTypeReference($"{nameof(Briraria.Platform.GraphQL.Mutations.MutationEntityDataContainer)}"));
            List<ITypeWithPropertiesAdapter> entities = new List<ITypeWithPropertiesAdapter>();
            // Fills the list with the root type first, then each derived type depth-first, so the
            // generated properties follow that order.
            RecursivePushDerivedTypes(entities, Type);
            // Only the root type gets a Delete property; derived types never receive one.
            AddEntityDataProperty(container, Type, MutationActionType.Delete);
            foreach (var entity in entities)
            {
                foreach (MutationActionType action in MutationActionTypeExtensions.Values)
                {
                    // Skips Delete here so the root type does not get a second Delete property
                    // with the same name.
                    if (action != MutationActionType.Delete)
                        AddEntityDataProperty(container, entity, action);
                }

            }
        }

        private void RecursivePushDerivedTypes(List<ITypeWithPropertiesAdapter> entities, ITypeWithPropertiesAdapter type)
        {
            entities.Add(type);
            // Each element of DerivedTypes is cast to the concrete TypeWithPropertiesAdapter, so
            // an element of any other implementation throws InvalidCastException.
            foreach (TypeWithPropertiesAdapter derivedType in type.DerivedTypes)
            {
                RecursivePushDerivedTypes(entities, derivedType);
            }
        }

        private void AddEntityDataProperty(CodeTypeDeclaration type, ITypeWithPropertiesAdapter currentOrDerivedEntity, MutationActionType action)
        {
            // The list holds exactly one name, so the loop below runs once per call.
            List<string> shouldAddProperties = new List<string>() { CSNames.MutationEntityContainer_EntityDataProperty(currentOrDerivedEntity, action) };


            foreach (var propName in shouldAddProperties)
            {
                // The property type is the entity's mutation type name, adjusted by
                // ConsiderNamespace relative to the root Type, since a derived entity may live
                // elsewhere.
                var prop = type.AddSimpleProperty(new CodeTypeReference(CSNames.MutationEntityTypeName(currentOrDerivedEntity).ConsiderNamespace(Type, currentOrDerivedEntity)), propName);
                // An action outside these four cases gets a property whose setter has no added
                // statement.
                switch (action)
                {
                    case MutationActionType.Update:
                        prop.SetStatements.Add(new CodeSnippetExpression(CSNames.BuildActionContainerStatementTextByOperationName("Update")));
                        break;
                    case MutationActionType.Delete:
                        prop.SetStatements.Add(new CodeSnippetExpression(CSNames.BuildActionContainerStatementTextByOperationName("Delete")));
                        break;
                    case MutationActionType.Create:
                        prop.SetStatements.Add(new CodeSnippetExpression(CSNames.BuildActionContainerStatementTextByOperationName("Create")));
                        break;
                    case MutationActionType.Attach:
                        prop.SetStatements.Add(new CodeSnippetExpression(CSNames.BuildActionContainerStatementTextByOperationName("Attach")));
                        break;
                }
            }
        }

    }
}
