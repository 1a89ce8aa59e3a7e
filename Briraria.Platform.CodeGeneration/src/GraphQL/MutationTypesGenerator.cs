/*
 * Emits the GraphQL mutation types for a single type adapter into a shared CodeNamespace.
 * GenerateAll does nothing unless the type participates in mutations. Otherwise it always runs the
 * entity-data generator. When the type also loads from the database separately and has a primary
 * key, it additionally produces the data container, a mutate-argument class, a delete-argument
 * class and a payload class. Both argument classes derive from MutationEntityArgument and override
 * CreatePayload to build the payload class generated in the same pass. That payload class is
 * referenced only by name, so generating it after them still compiles.
 */
using System.CodeDom;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class MutationTypesGenerator
    {
        /// <summary>
        /// Both helper generators are bound to the same namespace and type as this instance.
        /// Reassigning CodeNamespace or Type later does not change them.
        /// </summary>
        MutationEntityDataGenerator _mutationEntityDataGenerator;
        MutationEntityDataContainerGenerator _mutationEntityDataContainerGenerator;
        public CodeNamespace CodeNamespace { get; set; }

        public ITypeWithPropertiesAdapter Type { get; set; }

        public MutationTypesGenerator(CodeNamespace codeNamespace, ITypeWithPropertiesAdapter type)
        {
            CodeNamespace = codeNamespace;
            Type = type;
            _mutationEntityDataGenerator = new MutationEntityDataGenerator(codeNamespace, type);
            _mutationEntityDataContainerGenerator = new MutationEntityDataContainerGenerator(codeNamespace, type);
        }

        /// <summary>
        /// Builds the argument class for create and update mutations: a Data property of the
        /// mutation entity type plus overrides of MutationData and CreatePayload.
        /// </summary>
        CodeTypeDeclaration AddMutateEntityArgumentInputType()
        {
            CodeTypeDeclaration type = new CodeTypeDeclaration()
            {
                IsClass = true,
                TypeAttributes = System.Reflection.TypeAttributes.Public,
                Name = CSNames.MutateEntityArgumentTypeName(Type)
            };

            CodeNamespace.Types.Add(type);
            type.BaseTypes.Add(new CodeTypeReference("MutationEntityArgument"));

            type.AddSimpleProperty(new CodeTypeReference(CSNames.MutationEntityTypeName(Type)), "Data");

            CodeMemberProperty mutationDataImplementationProperty = new CodeMemberProperty()
            {
                Type = new CodeTypeReference("IMutationEntityData"),
                Attributes = MemberAttributes.Override | MemberAttributes.Public,
                Name = "MutationData"
            };
            // Falls back to a new empty data object, so MutationData from this getter never
            // returns null even when Data was not supplied.
            mutationDataImplementationProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression($"Data ?? new {CSNames.MutationEntityTypeName(Type)}()")));
            type.Members.Add(mutationDataImplementationProperty);


            type.Members.Add(GenerateMutateEntityPayloadType());

            return type;
        }

        /// <summary>
        /// Builds the delete-argument class, which accepts one key object (Pk) or a list of them
        /// (Pks), both of the mutation entity data type.
        /// </summary>
        CodeTypeDeclaration AddDeleteEntityArgumentInputType()
        {
            CodeTypeDeclaration type = new CodeTypeDeclaration()
            {
                IsClass = true,
                TypeAttributes = System.Reflection.TypeAttributes.Public,
                Name = CSNames.DeleteEntityArgumentTypeName(Type)
            };

            CodeNamespace.Types.Add(type);
            type.BaseTypes.Add(new CodeTypeReference("MutationEntityArgument"));

            type.AddSimpleProperty(new CodeTypeReference(CSNames.MutationEntityTypeName(Type)), "Pk");
            type.AddSimpleProperty(new CodeTypeReference($"List<{CSNames.MutationEntityTypeName(Type)}>"), "Pks");

            CodeMemberProperty mutationDataImplementationProperty = new CodeMemberProperty()
            {
                Type = new CodeTypeReference("IMutationEntityData"),
                Attributes = MemberAttributes.Override | MemberAttributes.Public,
                Name = "MutationData"
            };
            // Unlike the mutate argument there is no fallback, so MutationData is null when Pk was
            // not set.
            mutationDataImplementationProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression($"Pk")));
            type.Members.Add(mutationDataImplementationProperty);

            CodeMemberProperty mutationDataListImplementationProperty = new CodeMemberProperty()
            {
                Type = new CodeTypeReference("IEnumerable<IMutationEntityData>"),
                Attributes = MemberAttributes.Override | MemberAttributes.Public,
                Name = "MutationDataList"
            };
            // Returning List<T> as IEnumerable<IMutationEntityData> relies on covariance, so it
            // compiles only if the generated data type is a class implementing
            // IMutationEntityData.
            mutationDataListImplementationProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression($"Pks")));
            type.Members.Add(mutationDataListImplementationProperty);

            type.Members.Add(GenerateMutateEntityPayloadType());

            return type;
        }

        /// <summary>
        /// Produces a fresh CreatePayload override on each call, because one member object is added
        /// to two different classes and each needs its own copy.
        /// </summary>
        CodeMemberMethod GenerateMutateEntityPayloadType()
        {
            CodeMemberMethod createPayloadMethod = new CodeMemberMethod()
            {
                ReturnType = new CodeTypeReference("MutationPayload"),
                Attributes = MemberAttributes.Override | MemberAttributes.Public,
                Name = CSMethodNames.MutationEntityArgument_CreatePayload
            };

            createPayloadMethod.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression($"new {CSNames.MutateEntityPayloadTypeName(Type)}()")));

            return createPayloadMethod;
        }

        CodeTypeDeclaration AddMutateEntityPayloadType()
        {
            CodeTypeDeclaration type = new CodeTypeDeclaration()
            {
                IsClass = true,
                TypeAttributes = System.Reflection.TypeAttributes.Public,
                Name = CSNames.MutateEntityPayloadTypeName(Type)
            };

            CodeNamespace.Types.Add(type);
            // The generic argument uses the short interface name, whereas the other generators use
            // the full name, so the interface must resolve from this namespace's imports.
            type.BaseTypes.Add(new CodeTypeReference("MutationPayload<" + Type.CSInterfaceName + ">"));

            return type;
        }

        public void GenerateAll()
        {
            if (Type.ParticipatesInMutations)
            {
                _mutationEntityDataGenerator.Generate();
                // The container, argument and payload types need entities that can be loaded on
                // their own by primary key; other participating types get only the entity data.
                if (Type.LoadsFromDbSeparately && Type.HasPK)
                {
                    _mutationEntityDataContainerGenerator.Generate();
                    AddMutateEntityArgumentInputType();
                    AddDeleteEntityArgumentInputType();
                    AddMutateEntityPayloadType();
                }
            }
        }
    }
}
