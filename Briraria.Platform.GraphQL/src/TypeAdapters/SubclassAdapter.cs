/*
 * Exposes a subclass mapping as an entity adapter. It reads extends, plural name and the mapped
 * flag from the mapping, and returns its nested subclasses so that CreateAllLevelsEntities
 * recurses into them.
 */
using System.Collections.Generic;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class SubclassAdapter : EntityAdapter
    {
        public SubclassAdapter(HbmSubclass raw, HbmMapping ownerMapping)
            : base(ownerMapping)
        {
            Raw = raw;

            CalculatePropertiesOnCreating();
        }

        public HbmSubclass Raw { get; }

        public override IEntityMapping RawEntity => Raw;

        public override string Extends => Raw.extends;

        public override string PluralName => Raw.pluralname;

        public override bool Mapped => Raw.mapped;

        public override IEnumerable<HbmSubclass> Subclasses => Raw.Subclasses;
    }
}
