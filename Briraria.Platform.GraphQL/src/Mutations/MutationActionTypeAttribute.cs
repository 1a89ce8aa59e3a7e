/*
 * Marks a field or property with one mutation action type, which is fixed once the attribute is
 * constructed.
 */
using System;

namespace Briraria.Platform.GraphQL.Mutations
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class MutationActionTypeAttribute : Attribute
	{
		public MutationActionType ActionType { get; private set; }

		public MutationActionTypeAttribute(MutationActionType actionType)
		{
			ActionType = actionType;
		}
	}
}
