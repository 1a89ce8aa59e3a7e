/*
 * String constants whose values equal their own identifiers through nameof, so User is "User".
 */
namespace Briraria.Platform.GraphQL.Common
{
    public class ExecutionConstants
    {
        public const string ServiceProvider = nameof(ServiceProvider);
        public const string User = nameof(User);
        public const string UserData = nameof(UserData);
    }
}
