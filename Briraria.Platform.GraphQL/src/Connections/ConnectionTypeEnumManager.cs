/*
 * Returns a new array on every call, listing the two connection types in order, Paged then
 * Cursored.
 */
namespace Briraria.Platform.GraphQL.Connections
{
    public static class ConnectionTypeEnumManager
    {
        public static ConnectionTypeEnum[] GetValues()
        {
            return new ConnectionTypeEnum[]
               {
                   ConnectionTypeEnum.Paged,
                   ConnectionTypeEnum.Cursored
               };
        }
    }
}
