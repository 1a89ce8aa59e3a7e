/*
 * Attaches mutation metadata to a field or property: a polymorphic-set flag, a type category and
 * the name of a component creation method. Each is optional and defaults to false, None and null.
 */
using System;

namespace Briraria.Platform.GraphQL.Mutations
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class MutationPropertyInfoAttribute : Attribute
	{
		public bool IsPolymorphicSet { get; set; }
		public MutationPropertyTypeCategory TypeCategory { get; set; }
		public string ComponentCreationMethod { get; set; }

		public MutationPropertyInfoAttribute(bool isPolymorphicSet = false, MutationPropertyTypeCategory typeCategory = MutationPropertyTypeCategory.None, string componentCreationMethod = null)
		{
			IsPolymorphicSet = isPolymorphicSet;
			TypeCategory = typeCategory;
			ComponentCreationMethod = componentCreationMethod;
		}
	}
}
