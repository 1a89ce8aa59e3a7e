/*
 * Wraps a mapped HQL query as an API property. Its name, text, arguments, parameters, return class
 * and single-row flag are read live from the stored HbmQuery each time they are accessed. The base
 * gets a null property mapping, so the query object is the only source of these values. The linked
 * entity adapter is resolved through the types registry on demand and kept once found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Extensions;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class EntityHqlQueryInfo : EntityBasePropertyInfo, IReferenceEntity
	{
        /// <summary>
        ///     To be able of checking singlerow
        /// </summary>
        private readonly HbmQuery _hbmQuery;
        /// <summary>
        ///     Arguments as name, type.
        /// </summary>
		public IEnumerable<(string name, Type type)> Arguments => _hbmQuery.GetArgumentInfos();
        public string Text => _hbmQuery.GetText();
		/// <summary>
        ///     Hql name of the property
        /// </summary>
        public override string Name => _hbmQuery.Name;
		/// <summary>
        ///     Entity to link
        /// </summary>
        public string LinkedClass => _hbmQuery.Items.OfType<HbmReturn>().Select(r => r.@class).Single();
		/// <summary>
        ///     Entity to link
        /// </summary>
        public EntityAdapter LinkedEntity { get; private set; }
		public IEnumerable<HqlQueryParam> QueryParams => _hbmQuery.Items.OfType<HbmQueryParam>().Select(p => new HqlQueryParam { Name = p.name, Type = p.type });
		public bool SingleRow => _hbmQuery.singlerow;
        public EntityHqlQueryInfo(HbmQuery hbmQuery, IHasApiProperties owner)
			: base(owner, null)
        {
            _hbmQuery = hbmQuery;
        }
		/// <summary>
		/// Once a non-null adapter is stored, later calls skip the registry. A null lookup result
		/// is tried again on the next call.
		/// </summary>
		public override void EnsureLinkedEntity(TypesRegistry registry)
        {
            if (LinkedEntity == null)
            {
                LinkedEntity = registry.GetLinked(this);
            }
        }
	}
}
