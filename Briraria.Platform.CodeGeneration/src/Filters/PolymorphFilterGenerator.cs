/*
 * Builds a QueryFilter subclass for a many-to-any property, with one collection operation set per
 * unique linked entity, each carrying navigation, owner and polymorphic attributes plus a
 * generated queryable expression. The class is added to the namespace only when it has members,
 * and TryAddClass returns whether that happened.
 */
using System.CodeDom;
using System.Reflection;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.CodeGeneration.Filters;

public class PolymorphFilterGenerator : BaseFilterGenerator
{
    private readonly EntityManyToAnyInfo _entityManyToAnyInfo;
    
    public PolymorphFilterGenerator(CodeNamespace codeNamespace, TypeWithPropertiesAdapter ownerType, EntityManyToAnyInfo manyToAnyInfo)
        : base(codeNamespace, ownerType)
    {
        _entityManyToAnyInfo = manyToAnyInfo;
    }

    public bool TryAddClass()
    {
        ResultType = new CodeTypeDeclaration
        {
            IsClass = true,
            TypeAttributes = TypeAttributes.Public,
            Name = CSNames.PolymorphFilterClassName(Type, _entityManyToAnyInfo),
            BaseTypes =
            {
                "QueryFilter"
            }
        };

        foreach (var linkedEntity in _entityManyToAnyInfo.UniqueLinkedEntities)
        {
            var className = CSNames.FilterClassName(linkedEntity).ConsiderNamespace(Type, linkedEntity);
            var ct = new CodeTypeReference($@"CollectionOperationSet<{className}>");
            var prop = ResultType.AddSimpleProperty(ct, linkedEntity.Name);

            AddNavigationAttribute(prop, linkedEntity);
            AddPropertyOwnerAttribute(prop, _entityManyToAnyInfo); // Required for proper expression pathing to desired navigation property
            // The polymorphic attribute receives the owner type name, the linked entity name and
            // the many-to-any property name.
            AddPolymorphicAttribute(prop, Type.Name, linkedEntity.Name, _entityManyToAnyInfo.Name);

            GeneratePolymorphicQueryableExpression(_entityManyToAnyInfo, linkedEntity, CodeNamespace, Type);
        }

        // No operation sets, no point in generating a filter at all
        if (ResultType.Members.Count == 0)
        {
            return false;
        }

        // Only the Or field is added here, unlike the entity filter, which gets both And and Or
        // fields.
        AddOrField();
        CodeNamespace.Types.Add(ResultType);

        return true;
    }
}
