namespace Briraria.Platform.CodeGeneration.GraphQL
{
    /// <summary>
    /// Constants of the GraphQL code generation.
    /// </summary>
    public static class Constants
    {
    }
}
