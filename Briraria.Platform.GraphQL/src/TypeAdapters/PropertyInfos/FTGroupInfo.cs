/*
 * Holds a single settable name, given at construction, for an FT group.
 */
namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class FTGroupInfo
    {
        public string Name { get; set; }
        public FTGroupInfo(string name)
        {
            Name = name;
        }
    }
}
