namespace FactoryIO.Scripting
{
    /// <summary>
    /// Raised by LocalizationManager when the language list is known and when the language changes.
    /// </summary>
    public delegate void LanguageChangeHandler(LocalizationManager sender);
}
