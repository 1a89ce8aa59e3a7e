/*
 * Describes a key made from a single mapped id. It records whether the id's generator is identity
 * and adds one EntityIdInfo to Properties. IsIdentity reports the stored flag. Copy carries that
 * flag over before the shared base fields.
 */
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey
{
    public class IdInfo : BasePKInfo
    {
        private bool _isIdentity;
        public override bool IsIdentity => _isIdentity;

        private IdInfo() { }
        public IdInfo(HbmId id, EntityAdapter entity) : base(entity)
        {
            // The comparison is an exact, case-sensitive string match. A missing generator makes
            // the left side null, which yields false rather than an exception.
            _isIdentity = (id.generator?.@class == "identity");
            var idInfo = new EntityIdInfo(id, entity);
            Properties.Add(idInfo);
        }

        /// <summary>
        /// Copy passes a new IdInfo, so the cast succeeds. Passing any other BasePKInfo subtype
        /// here would throw InvalidCastException.
        /// </summary>
        protected override void CopyTo(BasePKInfo pk)
        {
            ((IdInfo)pk)._isIdentity = _isIdentity;
            base.CopyTo(pk);
        }
        public override BasePKInfo Copy()
        {
            var pk = new IdInfo();
            this.CopyTo(pk);
            return pk;
        }
    }
}
