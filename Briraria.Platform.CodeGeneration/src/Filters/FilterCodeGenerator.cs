/*
 * Builds a CodeDom filter class for one entity type and adds it to the given namespace. AddClass
 * creates the class on the typed query filter base and interface, adds the And and Or fields, then
 * fills it with operation-set properties. Primary key properties come first, then each API
 * property is sent by its kind to a helper, and for mapped types full-text groups come last.
 * ResultType is the shared state every helper writes into, so AddClass must assign it before any
 * helper runs.
 */
using System;
using System.CodeDom;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.Filters;

public class FilterCodeGenerator : BaseFilterGenerator
{
    public FilterCodeGenerator(CodeNamespace codeNamespace, TypeWithPropertiesAdapter type)
        : base(codeNamespace, type)
    {
    }

    /// <summary>
    /// Adds a PrimaryKey attribute whose arguments are the data-context interface type, the
    /// _LambdaExpressions type, the name of the primary-key lambda method, and then every key
    /// property name passed through Quote. With no key or an empty key list it returns before
    /// adding either the attribute or the lambda.
    /// </summary>
    private void AddPKAttribute()
    {
        if (Type.PK is null || Type.PK.Properties.Count == 0)
        {
            return;
        }

        var pkAttr = new CodeAttributeDeclaration(new CodeTypeReference("Briraria.Platform.Storage.Attributes.PrimaryKey"));
        pkAttr.Arguments.Add(new CodeAttributeArgument(new CodeSnippetExpression($"typeof({Type.DataContextInterface.Name})")));
        pkAttr.Arguments.Add(new CodeAttributeArgument(new CodeSnippetExpression("typeof(_LambdaExpressions)")));
        pkAttr.Arguments.Add(new CodeAttributeArgument(new CodeSnippetExpression($"nameof(_LambdaExpressions.{CSMethodNames.LambdaExpressionByPrimaryKeys(Type)})")));

        // Property names follow the three fixed arguments in key order, so a key of Id and Version
        // yields five arguments, with Id fourth and Version fifth.
        foreach (var propertyInfo in Type.PK.Properties)
        {
            pkAttr.Arguments.Add(new CodeAttributeArgument(new CodeSnippetExpression(propertyInfo.Name.Quote())));
        }

        ResultType.CustomAttributes.Add(pkAttr);

        // Generates the lambda method that the nameof argument above names, and a nameof in the
        // generated code only compiles if that member exists.
        AddLambdaExpressionByPrimaryKeys();
    }

    /// <summary>
    /// The null-conditional lets a property with no HbmTypeInfo or no operation set type be skipped
    /// without adding anything.
    /// </summary>
    private void AddSimpleOperationSet(EntitySimplePropertyInfo propertyInfo)
    {
        if (propertyInfo.HbmTypeInfo?.OperationSetType is null)
        {
            return;
        }
        var ct = new CodeTypeReference(propertyInfo.HbmTypeInfo.OperationSetType.Name);
        var prop = ResultType.AddSimpleProperty(ct, propertyInfo.Name);

        // Handle-typed properties get the operation-set property but no owner attribute.
        if (!propertyInfo.HbmTypeInfo.IsHandle)
        {
            AddPropertyOwnerAttribute(prop, propertyInfo);
        }
    }

    /// <summary>
    /// Full-text groups become plain FTGroupOperationSet properties named after the group, with no
    /// attributes.
    /// </summary>
    private void AddFTGroupOperationSet(FTGroupInfo ftGroup)
    {
        var ct = new CodeTypeReference(CSTypes.FTGroupOperationSet.Name);
        ResultType.AddSimpleProperty(ct, ftGroup.Name);
    }
    
    /// <summary>
    /// The property type is the component's filter class name, resolved through ConsiderNamespace
    /// against the owning type.
    /// </summary>
    private void AddComponentProperty(ComponentPropertyInfo propertyInfo)
    {
        var componentClass = propertyInfo.ComponentClass;
        var ct = new CodeTypeReference(CSNames.FilterClassName(componentClass).ConsiderNamespace(Type, componentClass));
        var prop = ResultType.AddSimpleProperty(ct, propertyInfo.Name);
        AddPropertyOwnerAttribute(prop, propertyInfo);
    }

    /// <summary>
    /// Serves both many-to-one and one-to-one links and adds only the owner attribute, unlike the
    /// HQL single-row variant, which also adds navigation and polymorphic attributes.
    /// </summary>
    private void AddXToOneOperationSet(EntityFKLinkInfo propertyInfo)
    {
        var linkedEntity = propertyInfo.LinkedEntity;
        var className = CSNames.FilterClassName(linkedEntity).ConsiderNamespace(Type, linkedEntity);

        var ct = new CodeTypeReference($"XToOneOperationSet<{className}>");
        var prop = ResultType.AddSimpleProperty(ct, propertyInfo.Name);

        AddPropertyOwnerAttribute(prop, propertyInfo);
    }

    /// <summary>
    /// The polymorph generator adds its own class to the namespace, and the property referring to
    /// it is added only when TryAddClass reports that the class was created.
    /// </summary>
    private void AddXToOneOperationSet(EntityManyToAnyInfo manyToAnyInfo)
    {
        var polymorphFilter = new PolymorphFilterGenerator(CodeNamespace, Type, manyToAnyInfo);

        if (polymorphFilter.TryAddClass())
        {
            var ct = new CodeTypeReference(polymorphFilter.ResultType.Name);
            ResultType.AddSimpleProperty(ct, manyToAnyInfo.Name);
        }
    }

    /// <summary>
    /// Only sets whose item is one-to-many produce a property; any other set item type adds
    /// nothing.
    /// </summary>
    private void AddCollectionOperationSet(EntitySetInfo propertyInfo)
    {
        if (propertyInfo.Set.Item is HbmOneToMany)
        {
            var linkedEntity = propertyInfo.LinkedEntity;
            var className = CSNames.FilterClassName(linkedEntity).ConsiderNamespace(Type, linkedEntity);

            var ct = new CodeTypeReference($"CollectionOperationSet<{className}>");
            var prop = ResultType.AddSimpleProperty(ct, propertyInfo.Name);

            AddPropertyOwnerAttribute(prop, propertyInfo);
            AddNavigationAttribute(prop, linkedEntity);

            // Polymorphic sets also get the polymorphic attribute and a queryable expression built
            // for the linked entity.
            if (propertyInfo.IsPolymorphic)
            {
                AddPolymorphicAttribute(prop, linkedEntity);
                GeneratePolymorphicQueryableExpression(propertyInfo, CodeNamespace, Type, propertyInfo.LinkedEntity);
            }
        }
    }

    /// <summary>
    /// Multi-row HQL queries always get navigation and polymorphic attributes plus a queryable
    /// expression, whether or not the linked entity is polymorphic.
    /// </summary>
    private void AddCollectionOperationSet(EntityHqlQueryInfo propertyInfo)
    {
        var linkedEntity = propertyInfo.LinkedEntity;
        var className = CSNames.FilterClassName(linkedEntity).ConsiderNamespace(Type, linkedEntity);

        var ct = new CodeTypeReference($"CollectionOperationSet<{className}>");
        var prop = ResultType.AddSimpleProperty(ct, propertyInfo.Name);

        AddPropertyOwnerAttribute(prop, propertyInfo);
        AddNavigationAttribute(prop, linkedEntity);
        AddPolymorphicAttribute(prop, propertyInfo);
        GeneratePolymorphicQueryableExpression(propertyInfo, CodeNamespace, Type);
    }

    /// <summary>
    /// Single-row HQL queries are built like the multi-row case but typed as XToOneOperationSet.
    /// </summary>
    private void AddXToOneOperationSet(EntityHqlQueryInfo propertyInfo)
    {
        var linkedEntity = propertyInfo.LinkedEntity;
        var className = CSNames.FilterClassName(linkedEntity).ConsiderNamespace(Type, linkedEntity);

        var ct = new CodeTypeReference($"XToOneOperationSet<{className}>");
        var prop = ResultType.AddSimpleProperty(ct, propertyInfo.Name);

        AddPropertyOwnerAttribute(prop, propertyInfo);
        AddNavigationAttribute(prop, linkedEntity);
        AddPolymorphicAttribute(prop, propertyInfo);

        GeneratePolymorphicQueryableExpression(propertyInfo, CodeNamespace, Type);
    }

    /// <summary>
    /// The class is added to the namespace before its members, which still works because later
    /// helpers mutate the same declaration object.
    /// </summary>
    public void AddClass()
    {
        ResultType = new CodeTypeDeclaration
        {
            IsClass = true,
            TypeAttributes = System.Reflection.TypeAttributes.Public,
            Name = CSNames.FilterClassName(Type)
        };

        var ctRef = new CodeTypeReference(CSNames.QueryFilterTypedClassName(Type));
        var ifaceRef = new CodeTypeReference(CSNames.IQueryFilterInterface(Type));

        ResultType.BaseTypes.Add(ctRef);
        ResultType.BaseTypes.Add(ifaceRef);

        CodeNamespace.Types.Add(ResultType);

        AddAndField();
        AddOrField();

        Type.CheckInitialized();

        // Key properties become operation sets even on unmapped types, while the PrimaryKey
        // attribute and its lambda are added only for mapped types.
        if (Type.PK is not null)
        {
            if (Type.Mapped)
            {
                AddPKAttribute();
            }
            foreach (var propertyInfo in Type.PK.Properties)
            {
                AddSimpleOperationSet(propertyInfo);
            }
        }

        // Properties of any kind not matched below add nothing, and HQL queries are split by
        // SingleRow into collection and single-value operation sets.
        foreach (var propertyInfoBase in Type.ApiPropertiesIncludingBase)
        {
            switch (propertyInfoBase)
            {
                case EntitySimplePropertyInfo prop:
                    AddSimpleOperationSet(prop);
                    break;
                case ComponentPropertyInfo componentProp:
                    AddComponentProperty(componentProp);
                    break;
                case EntitySetInfo set:
                    AddCollectionOperationSet(set);
                    break;
                case EntityManyToOneInfo m2o:
                    AddXToOneOperationSet(m2o);
                    break;
                case EntityOneToOneInfo o2o:
                    AddXToOneOperationSet(o2o);
                    break;
                case EntityManyToAnyInfo m2a:
                    AddXToOneOperationSet(m2a);
                    break;
                case EntityHqlQueryInfo { SingleRow: false } hql:
                    AddCollectionOperationSet(hql);
                    break;
                case EntityHqlQueryInfo { SingleRow: true } hql:
                    AddXToOneOperationSet(hql);
                    break;
            }
        }

        // Full-text group operation sets, including inherited groups, exist only on mapped types.
        if (Type.Mapped)
        {
            foreach (var ftGroup in Type.FTGroupsIncludingBase)
            {
                AddFTGroupOperationSet(ftGroup);
            }
        }
    }
}
