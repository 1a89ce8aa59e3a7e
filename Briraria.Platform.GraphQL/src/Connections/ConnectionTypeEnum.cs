/*
 * Five connection kinds; declaration order fixes the values, so Paged is 0 and the default.
 */
namespace Briraria.Platform.GraphQL.Connections
{
    public enum ConnectionTypeEnum
    {
        Paged,
        Cursored,
        Legacy,
        CursorBased,
        RelayCursored
    }
}
