/*
 * Describes a key made from one unique mapped property. The property is stored as the only entry
 * in Properties, and Copy follows the same private-constructor-then-CopyTo pattern as the other
 * key types.
 */
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;

namespace Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey
{
    public class UniqueFieldPKInfo : BasePKInfo
    {
        private UniqueFieldPKInfo() { }
        /// <summary>
        /// The EntityHbmPropertyInfo goes into the List&lt;EntitySimplePropertyInfo&gt;, so it must
        /// be a simple property type.
        /// </summary>
        public UniqueFieldPKInfo(EntityHbmPropertyInfo key, EntityAdapter entity) : base(entity)
        {
            this.Properties.Add(key);
        }

        protected override void CopyTo(BasePKInfo pk)
        {
            base.CopyTo(pk);
        }
        public override BasePKInfo Copy()
        {
            var pk = new UniqueFieldPKInfo();
            this.CopyTo(pk);
            return pk;
        }
    }
}
