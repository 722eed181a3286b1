/*
 * Applies the primary and secondary colours of the sibling ColorChoice to set material slots on up
 * to two renderers, once in Awake and again on each Changed event.
 */
using UnityEngine;

public class ApplyColorChoice : MonoBehaviour
{
	public Renderer primaryRenderer;
    public int primaryMaterialIndex;

    public Renderer secondaryRenderer;
    public int secondaryMaterialIndex;

    void Awake()
    {
    	var colorChoice = GetComponent<ColorChoice>();
    	colorChoice.Changed += OnChange;
    	// Applies the current choice right away so the renderers are coloured before any Changed
    	// event.
    	OnChange(colorChoice.Current);
    }

    void OnChange(ColorDefinition color)
    {
    	// A null renderer skips its colour, so either slot can be left unused.
    	if(primaryRenderer != null)
    	{
    		Common.SetColor(primaryRenderer,primaryMaterialIndex,color.Primary);
    	}
    	if(secondaryRenderer != null)
    	{
    		Common.SetColor(secondaryRenderer,secondaryMaterialIndex,color.Secondary);
    	}
    }
}
