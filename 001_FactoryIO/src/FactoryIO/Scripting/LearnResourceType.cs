namespace FactoryIO.Scripting
{
    /// <summary>
    /// The kind of a learning resource in the feed (the Type element of a LearnResource).
    /// </summary>
    public enum LearnResourceType
    {
        Documentation,
        Tutorial
    }
}
