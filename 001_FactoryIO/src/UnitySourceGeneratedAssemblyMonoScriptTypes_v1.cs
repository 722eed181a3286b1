partial class UnitySourceGeneratedAssemblyMonoScriptTypes_v1
{
    /// <summary>
    /// TotalTypes and TotalFiles are counts kept alongside the two byte arrays.
    /// </summary>
    struct MonoScriptData
    {
        public byte[] FilePathsData;
        public byte[] TypesData;
        public int TotalTypes;
        public int TotalFiles;
        public bool IsEditorOnly;
    }
}
