namespace FactoryIO.Scripting
{
    /// <summary>
    /// The kind of a resource link in the feed (the Type element of a ResourceLink).
    /// </summary>
    public enum ResourceType
    {
        Youtube,
        Facebook
    }
}
