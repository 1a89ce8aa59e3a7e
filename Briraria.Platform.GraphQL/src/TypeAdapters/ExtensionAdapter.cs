/*
 * Adapts an extension-subclass mapping into a named type part whose API properties come from the
 * mapping's properties plus its HQL queries. EnsureTargets resolves the named target entities
 * through the registry and adds this extension to each target's Extensions list.
 * EnsurePropertiesAndFTGroupsDeep then fills the properties on demand.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class ExtensionAdapter : TypePartAdapter, IHasApiProperties
    {
        public override bool SupportsName => true;
        public override bool SupportsCSInterface => true;

        public ExtensionAdapter(HbmExtensionSubclass raw, HbmMapping relatedMapping)
            : base(relatedMapping)
        {
            Raw = raw; 
            Name = raw.Name;

            // Name must already be set here, since the full name and C# interface names are
            // derived from it.
            CalculatePropertiesOnCreating();
        }

        public HbmExtensionSubclass Raw { get; }

        public IEntityMapping EntityMapping => Raw;

        public List<EntityAdapter> Targets { get; set; }

        public List<FTGroupInfo> FTGroups { get; private set; }        public IGqlExtensionAdapter GqlExtension { get; set; }
        #region Calculate properties

        public override void EnsurePropertiesAndFTGroupsDeep(TypesRegistry registry)
        {
            // The null checks turn repeated calls into no-ops. Property infos that
            // PropertyInfoManager returns as null are dropped before the queries are appended.
            if (ApiProperties == null)
                ApiProperties = EntityMapping.Properties.Select(p => PropertyInfoManager.Create(p, this, registry)).Where(p => p != null)
                                    .Concat(EntityMapping.HqlQueries.Select(q => new EntityHqlQueryInfo(q, this))).ToList();

            if (FTGroups == null)
                FTGroups = new List<FTGroupInfo>();

            // The TypePartAdapter implementation of this method is empty.
            base.EnsurePropertiesAndFTGroupsDeep(registry);
        }


        public void EnsureTargets(TypesRegistry registry)
        {
            // Without this guard, a second call would add this extension to each target's
            // Extensions list again.
            if (Targets != null) return;

            Targets = new List<EntityAdapter>();
            foreach (var target in Raw.Targets)
            {
                var fullname = MetadataNaming.GetTypeFullName(Namespace, target.name);
                var targetEntity = (EntityAdapter) registry.TypeByFullName[fullname];
                Targets.Add(targetEntity);
                targetEntity.Extensions.Add(this);                
            }
        }
        #endregion
    }
}
