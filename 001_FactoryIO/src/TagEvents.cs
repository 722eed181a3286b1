/*
 * Command-line event arguments: one carries text to complete and matches to skip, with results
 * written back; the other carries a command line.
 */
using System;

public class AutocompleteCommandEventArgs : EventArgs
{
	public AutocompleteCommandEventArgs(string commandToComplete, int matchesToSkip)
	{
		CommandToComplete = commandToComplete;
		MatchesToSkip = matchesToSkip;
	}

	public string CommandToComplete { get; private set; }

	public int MatchesToSkip { get; private set; }

	public bool Matched { get; set; }

	public string CompletedCommand { get; set; }
}

public class CommandLineEventArgs : EventArgs
{
	public CommandLineEventArgs(string commandLine)
	{
		CommandLine = commandLine;
	}

	public string CommandLine { get; private set; }
}
