/// <summary>
/// Raised by the console when Tab asks to complete the line being typed.
/// </summary>
public delegate void AutoCompleteCommandEventHander(Console sender, AutocompleteCommandEventArgs args);
