/*
 * Describes a key made of several mapped key properties. The constructor wraps each HbmKeyProperty
 * in an EntityKeyPropertyInfo and adds it to Properties in list order, so an empty list leaves no
 * properties. Copy works through the private constructor and the inherited CopyTo.
 */
using System.Collections.Generic;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey
{
    public class CompositeIdInfo : BasePKInfo
    {
        /// <summary>
        /// Used by Copy to get an empty instance that CopyTo then fills.
        /// </summary>
        private CompositeIdInfo() { }
        public CompositeIdInfo(List<HbmKeyProperty> keys, EntityAdapter entity) : base(entity)
        {
            foreach (var key in keys)
            {
                var keysInfo = new EntityKeyPropertyInfo(key, entity);
                this.Properties.Add(keysInfo);
            }
        }

        protected override void CopyTo(BasePKInfo pk)
        {
            base.CopyTo(pk);
        }
        public override BasePKInfo Copy()
        {
            var pk = new CompositeIdInfo();
            this.CopyTo(pk);
            return pk;
        }
    }
}
