/*
 * Property attribute that stores a default discriminator value as an untyped object given to the
 * constructor.
 */
using System;

namespace Briraria.Platform.GraphQL.Mutations
{
	[AttributeUsage(AttributeTargets.Property)]
	public class MutationPolymorphicTargetAttribute : Attribute
	{
		public object DefaultDiscriminatorValue { get; set; }

		public MutationPolymorphicTargetAttribute(object defaultDiscriminatorValue)
		{
			DefaultDiscriminatorValue = defaultDiscriminatorValue;
		}
	}
}
