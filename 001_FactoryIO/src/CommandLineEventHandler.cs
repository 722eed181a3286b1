/// <summary>
/// Raised by the console when a line is entered.
/// </summary>
public delegate void CommandLineEventHandler(Console sender, CommandLineEventArgs args);
