/*
 * Represents a type without a key: it keeps the owner and adds no properties, so NeedsComparer and
 * IsIdentity are false.
 */
namespace Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey
{
    public class NoPKInfo : BasePKInfo
    {
        private NoPKInfo() { }
        /// <summary>
        /// Properties stays empty. The name builders that read Properties[0] take their non-alt
        /// branch for this type.
        /// </summary>
        public NoPKInfo(TypeWithPropertiesAdapter entity) : base(entity)
        {
        }

        protected override void CopyTo(BasePKInfo pk)
        {
            base.CopyTo(pk);
        }
        public override BasePKInfo Copy()
        {
            var pk = new NoPKInfo();
            CopyTo(pk);
            return pk;
        }
    }
}
