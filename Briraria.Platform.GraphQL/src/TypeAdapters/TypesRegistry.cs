/*
 * Maps full type names to adapters and resolves the entity that each kind of reference property
 * points to. The target class from the mapping is qualified with the property's namespace through
 * MetadataNaming and then looked up. The linked lookups require the name to exist and cast the
 * result to EntityAdapter, throwing BuildSchemaException when it is missing. GetByHbmType returns
 * null for an unknown name.
 */
using System;
using System.Collections.Generic;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.Properties;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class TypesRegistry
    {
        /// <summary>
        /// The dictionary passed to the second constructor is used as is rather than copied, so the
        /// caller and the registry share entries.
        /// </summary>
        public Dictionary<string, TypePartAdapter> TypeByFullName { get; set; }

        public TypesRegistry()
        {
            TypeByFullName = new Dictionary<string, TypePartAdapter>();
        }

        public TypesRegistry(Dictionary<string, TypePartAdapter> typeByFullName)
        {
            TypeByFullName = typeByFullName;
        }

        /// <summary>
        /// A registered adapter that is not an EntityAdapter fails the cast with
        /// InvalidCastException rather than BuildSchemaException.
        /// </summary>
        private EntityAdapter GetEnsuredLinked(string typeName)
        {
            if (TypeByFullName.TryGetValue(typeName, out var typeAdapter))
                return (EntityAdapter)typeAdapter;

            throw new BuildSchemaException(
                Resources.LinkedTypeCannotBeFound.F(typeName));
        }

        public EntityAdapter GetLinked(EntityManyToOneInfo mtoInfo)
        {
            var typeName = MetadataNaming.GetTypeFullName(mtoInfo.Namespace, mtoInfo.Mto.Class);
            return GetEnsuredLinked(typeName);
        }

        /// <summary>
        /// Yields one pair per meta-value, in order and lazily, so a missing type throws only when
        /// enumeration reaches it.
        /// </summary>
        public IEnumerable<Tuple<EntityAdapter, HbmMetaValue>> GetLinked(EntityManyToAnyInfo anyInfo)
        {
            foreach (var hbmMetaValue in anyInfo.Any.MetaValues)
            {
                var typeName = MetadataNaming.GetTypeFullName(anyInfo.Namespace, hbmMetaValue.@class);
                var entityAdapter = GetEnsuredLinked(typeName);
                yield return new Tuple<EntityAdapter, HbmMetaValue>(entityAdapter, hbmMetaValue);
            }
        }

        public EntityAdapter GetLinked(EntityOneToOneInfo otoInfo)
        {
            var typeName = MetadataNaming.GetTypeFullName(otoInfo.Namespace, otoInfo.Oto.Class);
            return GetEnsuredLinked(typeName);
        }

        public EntityAdapter GetLinked(EntitySetInfo setInfo)
        {
            // Only one-to-many and many-to-many items name an entity class. Any other set item
            // gives null instead of an exception.
            if (setInfo.Set.Item is HbmOneToMany or HbmManyToMany)
            {
                var className = setInfo.Set.GetHbmSetItemClass();
                var typeName = MetadataNaming.GetTypeFullName(setInfo.Namespace, className);
                return GetEnsuredLinked(typeName);
            }
            return null;
        }

        public EntityAdapter GetLinked(EntityHqlQueryInfo hqlQueryInfo)
        {
            var typeName = MetadataNaming.GetTypeFullName(hqlQueryInfo.Namespace, hqlQueryInfo.LinkedClass);
            return GetEnsuredLinked(typeName);
        }

        /// <summary>
        /// Returns null for a name that is not registered, which the property constructors treat as
        /// an unresolved, non-registry type.
        /// </summary>
        public TypePartAdapter GetByHbmType(HbmType hbmType, string defaultNamespace)
        {
            string fullName = MetadataNaming.GetTypeFullName(defaultNamespace, hbmType.name);
            TypeByFullName.TryGetValue(fullName, out var result);
            return result;
        }
    }
}
