/*
 * Turns a named HQL query mapping into a type with properties that mirrors its single return
 * entity. The constructor resolves that entity from the registry and borrows its base type, while
 * the text, arguments and plural name come straight from the query. It needs a registry that
 * already holds the entities, and it takes no part in mutations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class HqlQueryAdapter : TypeWithPropertiesAdapter
    {
        private readonly HbmQuery _hbmQuery;

        public override bool ParticipatesInMutations => false;

        public HqlQueryAdapter(HbmQuery hbmQuery, HbmMapping ownerMapping, TypesRegistry typesRegistry, EntityAdapter ownerEntityAdapter = null)
            : base(ownerMapping)
        {
            _hbmQuery = hbmQuery;
            Name = hbmQuery.Name;
            OwnerEntityAdapter = ownerEntityAdapter;

            // Single requires exactly one return element among the query's items; none or several
            // throw.
            var returnClassName = hbmQuery.Items
                .OfType<HbmReturn>().Select(r => r.@class).Single();
            BaseEntityAdapter = EnsureReturnEntityAdapter(returnClassName, typesRegistry);
            BaseType = BaseEntityAdapter.BaseType;
        }

        public override TypeWithPropertiesAdapter BaseType { get; }

        public EntityAdapter BaseEntityAdapter { get; }

        public override IEnumerable<TypeWithPropertiesAdapter> DerivedTypes => null;

        public override bool LoadsFromDbSeparately => true;


        public override bool SupportsPluralName => true;
        public override string PluralName => _hbmQuery.Name;

        public string Text => _hbmQuery.GetText();

        public IEnumerable<(string name, Type type)> Arguments => _hbmQuery.GetArgumentInfos();


         /// <summary>
         /// Stays null when the query is created through RootContainer.CreateQueries, which passes
         /// no owner.
         /// </summary>
         public EntityAdapter OwnerEntityAdapter { get; }

        /// <summary>
        /// Combines the owning mapping's namespace with the class name and looks the result up. The
        /// entry must be an EntityAdapter, and a missing one ends construction with an exception
        /// carrying the full name.
        /// </summary>
        private EntityAdapter EnsureReturnEntityAdapter(string returnClassName, TypesRegistry typesRegistry)
        {
            var fullName = MetadataNaming.GetTypeFullName(Namespace, returnClassName);

            TypePartAdapter returnEntityAdapter;
            if (typesRegistry.TypeByFullName.TryGetValue(fullName, out returnEntityAdapter))
            {
                return (EntityAdapter)returnEntityAdapter;
            }

            throw new NullReferenceException(fullName);
        }

    }
}
