namespace Module.Reflection
{
    /// <summary>
    /// Reads a public property of an event payload whose type is not known at compile time
    /// (anonymous or private types of the framework).
    /// </summary>
    internal static class PropertyFetcher
    {
        public static object Fetch(object source, string name)
        {
            return source?.GetType().GetProperty(name)?.GetValue(source);
        }
    }
}
