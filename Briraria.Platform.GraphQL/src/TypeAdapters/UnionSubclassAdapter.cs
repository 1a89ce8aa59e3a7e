/*
 * Adapts a union-subclass mapping as an entity, reading its extends target, plural name, mapped
 * flag and nested union subclasses from the raw mapping.
 */
using System.Collections.Generic;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    /// <summary>
    /// Адаптация union-subclass хибернейта. Вспомогательный класс отображения, не добавляется в схему.
    /// </summary>
    public class UnionSubclassAdapter : EntityAdapter
    {
        /// <summary>
        /// Описание класса
        /// </summary>
        public HbmUnionSubclass Raw { get; }

        public override IEntityMapping RawEntity => Raw;

        public override string Extends => Raw.extends;

        public override string PluralName => Raw.pluralname;

        public override bool Mapped => Raw.mapped;

        public override IEnumerable<HbmUnionSubclass> UnionSubclasses => Raw.UnionSubclasses;

        public UnionSubclassAdapter(
            HbmUnionSubclass raw,
            HbmMapping ownerMapping)
            : base(ownerMapping)
        {
            // Raw must be assigned before CalculatePropertiesOnCreating runs, because the
            // plural-name check reads PluralName, which reads Raw.
            Raw = raw;
            CalculatePropertiesOnCreating();
        }
    }
}
