/*
 * Runs registered handlers for name:value command-line arguments, logging unknown names and
 * handler exceptions instead of stopping.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace FactoryIO.Scripting
{
	public class CommandLineParser
	{
		private Dictionary<string, Action<string>> options = new Dictionary<string, Action<string>>();
		public void Add(string command, Action<string> action)
		{
			options.Add(command, action);
		}

		public void Execute(string[] args)
		{
			foreach(var pair in Parse(args))
			{
				try
				{
					if (options.ContainsKey(pair.Key))
						options[pair.Key](pair.Value);
					else
						Debug.Log($"Unrecognized command line option: {pair.Key} : {pair.Value}");
				}
				catch(Exception ex)
				{
					Debug.Log($"Error executing command line option: {pair.Key} : {pair.Value} - {ex.Message}");
				}
			}
		}

		private Dictionary<string, string> Parse(string[] args)
		{
			var separator = new[] { ':' };
			// Splits at the first colon only and lowercases the key, so "Scene:a:b" gives "scene"
			// → "a:b" and "verbose" gives a null value; repeated keys make ToDictionary throw,
			// outside Execute's try.
			return args.ToDictionary(k => k.Split(separator, 2)[0].ToLower(), v => v.Split(separator, 2).Count() > 1 ? v.Split(separator, 2)[1] : null);
		}
	}
}
