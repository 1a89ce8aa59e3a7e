/*
 * Describes a key made from one simple property of a type. The public constructor stores that
 * property as the single entry in Properties. Copy builds an empty instance through the private
 * constructor and fills it through the inherited CopyTo.
 */
using System.Linq;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey
{
    public class AltPKInfo : BasePKInfo
    {
        /// <summary>
        /// FirstOrDefault returns the one property the public constructor added, or null if
        /// Properties is empty.
        /// </summary>
        public EntitySimplePropertyInfo Field => Properties.FirstOrDefault();

        /// <summary>
        /// Used only by Copy, which fills the new instance's fields right after construction.
        /// </summary>
        private AltPKInfo() { }
        public AltPKInfo(EntitySimplePropertyInfo field, TypeWithPropertiesAdapter type) : base(type)
        {
            Properties.Add(field);
        }

        protected override void CopyTo(BasePKInfo pk)
        {
            base.CopyTo(pk);
        }
        public override BasePKInfo Copy()
        {
            var pk = new AltPKInfo();
            this.CopyTo(pk);
            return pk;
        }
    }
}
