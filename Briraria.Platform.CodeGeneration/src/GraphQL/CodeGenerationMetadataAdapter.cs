/*
 * Turns built metadata into one CodeDom compile unit of consumer code. The business blob API class
 * is generated first. Entities, components and HQL queries are then grouped by namespace. Each
 * namespace can get a query class, shared by the per-type generators of that namespace, and each
 * type gets a generator chosen by its adapter type. Loader name duplicates are checked once
 * everything has been generated.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Linq;
using Briraria.Platform.CodeGeneration.Common;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.CodeGeneration.GraphQL.TypeGenerators;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.GraphQL.Connections;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class CodeGenerationMetadataAdapter
    {
        #region Properties

        public MetadataAdapter Metadata { get; set; }

        public bool SaveGeneratedCodeToProperty { get; set; }
        public bool SaveGeneratedCodeToFile { get; set; }
        public string GeneratedCodePathToSave { get; set; }
        public string BLBlobApiFullName { get; set; }

        public string GeneratedCode { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves the blob API name against the namespace of the first root mapping. With root
        /// namespace "A.B", no name gives "A.B.DefaultBusinessBlobApi" and "MyApi" gives
        /// "A.B.MyApi", while a dotted name is kept as is. With no root mappings the prefix is
        /// null, and the concatenation yields ".DefaultBusinessBlobApi".
        /// </summary>
        public CodeGenerationMetadataAdapter(MetadataAdapter metadata, string blBlobApiFullName = null)
        {
            Metadata = metadata;
            BLBlobApiFullName = blBlobApiFullName;
            if (string.IsNullOrEmpty(BLBlobApiFullName))
            {
                var rootMapping = Metadata.RootMappings.FirstOrDefault();
                BLBlobApiFullName = rootMapping?.@namespace + ".DefaultBusinessBlobApi";
            }
            else
            {
                if (!BLBlobApiFullName.Contains('.'))
                {
                    var rootMapping = Metadata.RootMappings.FirstOrDefault();
                    BLBlobApiFullName = rootMapping?.@namespace + $".{BLBlobApiFullName}";
                }
            }
        }

        #endregion

        #region methods

        public void Build()
        {
            Metadata.Build();
        }

        /// <summary>
        /// The state argument is passed unchanged to the entity and component generators. The HQL
        /// query generator does not receive it.
        /// </summary>
        public CodeCompileUnit GenerateConsumerCode(GenerationContentType contentType, CodeContext state = null)
        {
            var unit = new CodeCompileUnit();

            var businessBlobApiClass = new BLBlobApiGenerator(unit, BLBlobApiFullName, Metadata.AllEntities);
            businessBlobApiClass.Generate(contentType);

            // Cast gives the three sequences one element type so they can be concatenated. ToList
            // fixes the grouping before generation starts.
            var namespaceTypeGroups = Metadata.AllEntities.Cast<TypeWithPropertiesAdapter>().Concat(Metadata.AllComponents)
                .Concat(Metadata.HqlQueries).GroupBy(t => t.Namespace).ToList();

            var generateQuery = QueryCodeGenerator.ShouldBeGenerated(contentType);
            foreach (var namespaceTypeGroup in namespaceTypeGroups)
            {
                var currentNamespace = namespaceTypeGroup.Key;
                var codeNamespace = unit.EnsureCodeNamespace(currentNamespace);

                // Stays null when queries are not generated for this content type, and each type
                // generator receives that null.
                QueryCodeGenerator queryCodeGenerator = null;
                if (generateQuery)
                {
                    // Distinct keeps each data context interface of the namespace once before the
                    // query class is ensured.
                    var dataContextInterfaces = namespaceTypeGroup.Select(type => type.DataContextInterface).Distinct();

                    queryCodeGenerator = new QueryCodeGenerator(codeNamespace);
                    queryCodeGenerator.EnsureClass(dataContextInterfaces);
                }

                foreach (var graphqlType in namespaceTypeGroup)
                {
                    ITypeCodeGenerator codeGenerator;
                    switch (graphqlType)
                    {
                        case EntityAdapter entityType:
                            codeGenerator = new EntityCodeGenerator(entityType, unit, state);
                            break;
                        case ComponentClassAdapter componentClass:
                            codeGenerator = new ComponentClassCodeGenerator(componentClass, unit, state);
                            break;
                        case HqlQueryAdapter hqlQuery:
                            codeGenerator = new HqlQueryCodeGenerator(hqlQuery);
                            break;
                        // Any adapter other than the three handled kinds stops generation with
                        // NotImplementedException.
                        default:
                            throw new NotImplementedException("Не реализовано для типа: " +
                                                              graphqlType.GetType().Name);
                    }

                    codeGenerator.Generate(contentType, codeNamespace, queryCodeGenerator);
                }
            }

            // Runs once, after every type in every namespace has been generated.
            Metadata.CheckLoaderNameDuplicates();

            return unit;
        }

        #endregion
    }
}
