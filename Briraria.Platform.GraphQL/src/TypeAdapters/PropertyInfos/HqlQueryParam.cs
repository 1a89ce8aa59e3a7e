/*
 * Value-equal record pairing an HQL query parameter's name and type name.
 */
namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
	public record HqlQueryParam
	{
		public string Name { get; set; }
		public string Type { get; set; }
	}
}
