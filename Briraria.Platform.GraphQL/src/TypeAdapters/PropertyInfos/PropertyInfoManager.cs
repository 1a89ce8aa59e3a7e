/*
 * Creates the property-info class that matches a property mapping's runtime type. A null owner
 * throws, and unrecognised mapping kinds return null.
 */
using System;
using Briraria.Platform.GraphQL.TypeAdapters.Interfaces;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class PropertyInfoManager
    {
        public static EntityBasePropertyInfo Create(IEntityPropertyMapping propertyMapping, IHasApiProperties owner, TypesRegistry registry)
        {
            if (owner == null)
            {
				throw new ArgumentNullException(nameof(owner));
			}
			// The first matching case wins, so order matters if mapping types derive from one
			// another. Discriminators and plain properties without standard type info return null
			// instead of an object, so callers must skip nulls. A null mapping falls through to
			// default and also returns null.
			switch (propertyMapping)
			{
				case HbmDiscriminator hbmDiscriminator:
					var entityDiscriminator = new EntityHbmDiscriminator(hbmDiscriminator, owner, registry);
					if (!entityDiscriminator.IsTypeSupported)
					{
						return null;
					}
					return entityDiscriminator;
				case HbmProperty hbmProperty:
					var entityHbmPropertyInfo = new EntityHbmPropertyInfo(hbmProperty, owner, registry);
					if (!entityHbmPropertyInfo.IsTypeSupported)
					{
                        return null;
                    }
					return entityHbmPropertyInfo;
				case HbmSet set:
					return new EntitySetInfo(set, owner);
				case HbmManyToOne hbmManyToOne:
					return new EntityManyToOneInfo(hbmManyToOne, owner);
				case HbmOneToOne oto:
					return new EntityOneToOneInfo(oto, owner);
				case HbmAny any:
					return new EntityManyToAnyInfo(any, owner);
				case HbmComponent component:
					return new ComponentPropertyInfo(component, owner);
				default:
					return null;
			}
        }
	}
}
