namespace System.Linq
{
    // This names a member of the GraphQL runtime that the generated code uses; the generator takes
    // only its name, through nameof.
    internal static class LinqExtensions
    {
        public static void ToOwnerDictionaryAsync() { }
    }
}
