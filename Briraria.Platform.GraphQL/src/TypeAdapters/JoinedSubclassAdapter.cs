/*
 * Exposes a joined-subclass mapping as an entity adapter. It reads extends, plural name and the
 * mapped flag from the mapping, and returns its nested joined subclasses so that
 * CreateAllLevelsEntities recurses into them.
 */
using System.Collections.Generic;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class JoinedSubclassAdapter : EntityAdapter
    {
        public JoinedSubclassAdapter(HbmJoinedSubclass raw, HbmMapping ownerMapping)
            : base(ownerMapping)
        {
            Raw = raw;

            CalculatePropertiesOnCreating();
        }

        public HbmJoinedSubclass Raw { get; }

        public override IEntityMapping RawEntity => Raw;

        public override string Extends => Raw.extends;

        public override string PluralName => Raw.pluralname;

        public override bool Mapped => Raw.mapped;

        public override IEnumerable<HbmJoinedSubclass> JoinedSubclasses => Raw.JoinedSubclasses;
    }
}
