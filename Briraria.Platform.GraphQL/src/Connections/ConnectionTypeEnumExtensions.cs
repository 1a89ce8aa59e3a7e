namespace Briraria.Platform.GraphQL.Connections
{
	/// <summary>
	/// Extesnion method for <see cref="ConnectionTypeEnum"/>
	/// </summary>
	public static class ConnectionTypeEnumExtensions
	{
		/// <summary>
		/// Get the loader config name
		/// </summary>
		/// <param name="connectionType">The connection type</param>
		/// <param name="entityPluralName">The entity of entity</param>
		/// <returns>The loader config name</returns>
		public static string GetLoaderConfigName(this ConnectionTypeEnum connectionType, string entityPluralName)
		{
			// For example, plural name "Orders" with Paged gives "GetOrdersPagedConnection". The
			// enum value contributes its member name.
			return string.Format("Get{0}{1}Connection", entityPluralName, connectionType);
		}
	}
}
