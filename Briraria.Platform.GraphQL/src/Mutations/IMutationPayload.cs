/*
 * Contract for mutation results: status and message fields, a string-keyed indexer for extra
 * values, and a generic variant adding typed Data.
 */
namespace Briraria.Platform.GraphQL.Mutations
{
    public interface IMutationPayload
    {
        string ClientMutationId { get; set; }
        bool Success { get; set; }
        string Message { get; set; }
        string MessageCode { get; set; }
        string MessageData { get; set; }
        string SystemMessage { get; set; }

        object this[string key] { get; set; }
    }

    public interface IMutationPayload<T> : IMutationPayload
    {
        T Data { get; set; }
    }
}
