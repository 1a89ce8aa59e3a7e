/*
 * Base for the key descriptions of a type: single id, composite id, alternate key, unique field,
 * or no key. It holds the owning type, the key properties and two flags. Subclasses add their
 * properties in their constructors. Copy in each subclass creates a bare instance and calls CopyTo
 * to transfer the shared state.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey
{
    public abstract class BasePKInfo
    {
        public abstract BasePKInfo Copy();
        public TypeWithPropertiesAdapter Owner { get; set; }
        /// <summary>
        /// These two flags travel with Copy through CopyTo.
        /// </summary>
        public bool HaveGeneratedCSGetEntitiesByPKs { get; set; }
        public bool HaveGeneratedCSEntityToPKFunc { get; set; }
        /// <summary>
        /// The setter is private, so besides construction only CopyTo in this class can replace the
        /// list.
        /// </summary>
        public List<EntitySimplePropertyInfo> Properties { get; private set; } = new List<EntitySimplePropertyInfo>();
        /// <summary>
        /// True when at least one key property is a string compared case-insensitively. A key with
        /// an int and a case-insensitive string is true; an empty list, as in NoPKInfo, is false.
        /// </summary>
        public bool NeedsComparer => this.Properties.Any(p => p.IsStringType && !p.CaseSensitive);
        /// <summary>
        /// A get-only auto-property with no initializer, so it is false unless a subclass overrides
        /// it, as IdInfo does.
        /// </summary>
        public virtual bool IsIdentity { get; }

        protected BasePKInfo() { }
        public BasePKInfo(TypeWithPropertiesAdapter owner)
        {
            this.Owner = owner;
        }

        protected virtual void CopyTo(BasePKInfo pk)
        {
            pk.Owner = Owner;
            // The copy receives the same list instance, not a new list. Adding or removing a key
            // property through either object changes both.
            pk.Properties = Properties;
            pk.HaveGeneratedCSGetEntitiesByPKs = HaveGeneratedCSGetEntitiesByPKs;
            pk.HaveGeneratedCSEntityToPKFunc = HaveGeneratedCSEntityToPKFunc;
        }
    }
}
