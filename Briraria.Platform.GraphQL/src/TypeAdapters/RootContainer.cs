/*
 * Wraps one whole mapping document as the starting point for adapter creation. Its root classes
 * and subclass lists feed the inherited CreateAllLevelsEntities, and it also produces the
 * extension, enum and query adapters for that document. Having no name of its own, it skips the
 * full-name and interface calculation.
 */
using Briraria.Platform.Metadata;
using System.Linq;
using System.Collections.Generic;

namespace Briraria.Platform.GraphQL.TypeAdapters
{
    public class RootContainer : TypePartAdapter
    {
        public override bool SupportsName { get { return false; } }
        public override bool SupportsCSInterface { get { return false; } }

        #region Constructors

        public RootContainer(HbmMapping mapping)
            : base(mapping)
        {
            Raw = mapping;
        }

        #endregion

        #region Properties

        public HbmMapping Raw { get; }

        public override IEnumerable<HbmClass> Classes => Raw.RootClasses;
        public override IEnumerable<HbmSubclass> Subclasses => Raw.SubClasses;
        public override IEnumerable<HbmJoinedSubclass> JoinedSubclasses => Raw.JoinedSubclasses;
        public override IEnumerable<HbmUnionSubclass> UnionSubclasses => Raw.UnionSubclasses;


        public IEnumerable<HbmExtensionSubclass> ExtensionSubclassesDeep => HbmMappingExtension.GetExtensionSubclassMappings(Raw);

        public IEnumerable<HbmEnum> Enums => Raw.Enums;

        #endregion

        #region Adapters

        /// <summary>
        /// Results are lazy, so each enumeration builds new adapter instances; callers materialize
        /// them once.
        /// </summary>
        public IEnumerable<ExtensionAdapter> CreateExtensionAdaptersDeep()
        {
            return ExtensionSubclassesDeep.Select(c => new ExtensionAdapter(c, Raw));
        }

        public IEnumerable<EnumAdapter> CreateEnums()
        {
            return Enums.Select(e => new EnumAdapter(e, OwnerMapping));
        }

        public IEnumerable<HqlQueryAdapter> CreateQueries(TypesRegistry registry)
        {
            // OwnerMapping is the same document as Raw. No owner entity is passed, so each query's
            // OwnerEntityAdapter stays null.
            return OwnerMapping.HqlQueries.Select(e => new HqlQueryAdapter(e, OwnerMapping, registry));
        }
        #endregion
    }
}
