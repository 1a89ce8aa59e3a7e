using System.Linq;

namespace Briraria.Platform.GraphQL.Mutations
{
	///<summary>
	///Defines extension methods for <see cref="MutationActionType"/>.
	///</summary>
	public static class MutationActionTypeExtensions
	{
		/// <summary>
		/// Every MutationActionType value, cached once so callers don't repeat the reflection call
		/// to Enum.GetValues.
		/// </summary>
		public readonly static MutationActionType[] Values = ((MutationActionType[])System.Enum.GetValues(typeof(MutationActionType))).ToArray();
	}
}
