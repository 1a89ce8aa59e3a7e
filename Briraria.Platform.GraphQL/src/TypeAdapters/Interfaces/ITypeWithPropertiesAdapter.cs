/*
 * Contract for adapters of types with properties: base and derived type links, a plural name, API
 * properties and FT groups including the base, primary and alternative keys, and capability flags.
 * CheckInitialized is declared for checking that an adapter is ready.
 */
using System.Collections.Generic;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;

namespace Briraria.Platform.GraphQL.TypeAdapters.Interfaces
{
    public interface ITypeWithPropertiesAdapter : IHasApiProperties
    {
        TypeWithPropertiesAdapter BaseType { get; }
        IEnumerable<TypeWithPropertiesAdapter> DerivedTypes { get; }

        /// <summary>
        /// LoaderKeys builds entity loader keys by prefixing this with "Get".
        /// </summary>
        string PluralName { get; }
        bool LoadsFromDbSeparately { get; }

        List<EntityBasePropertyInfo> ApiPropertiesIncludingBase { get; }

        List<FTGroupInfo> FTGroupsIncludingBase { get; }

        BasePKInfo PK { get; }

        List<AltPKInfo> AlternativePKs { get; }

        bool HasPK { get; }

        bool ParticipatesInMutations { get; }

        bool SupportsFullText { get; }

        void CheckInitialized();
    }
}
