/*
 * Holds an array of ColorDefinition values in a ScriptableObject asset and exposes it as a
 * read-only list. The indexer, Count and both enumerators all read that serialized array directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "Color Definitions", order = 2000)]
public class ColorDefinitions : ScriptableObject, IReadOnlyList<ColorDefinition>
{	
	[SerializeField] ColorDefinition[] _values;
	public ColorDefinition this[int index]
	{
		// There is no setter, so code cannot replace entries through the list; an out-of-range
		// index throws as with any array.
		get{return _values[index];}
		
	}

	public int Count
	{
		get{return _values.Length;}
	}

	public IEnumerator<ColorDefinition> GetEnumerator()
	{
		return ((IEnumerable<ColorDefinition>)_values).GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return _values.GetEnumerator();
	}
}
