/*
 * Draws either the front-depth or the thickness texture of the ThicknessRenderer on the same
 * GameObject to the screen, through a material built from shader.
 */
using UnityEngine;

public class ShowThickness : MonoBehaviour
{
    public Shader shader;
    public bool showFront = true;


    private Material showDepthMaterial;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(showFront ? GetComponent<ThicknessRenderer>().frontDepthRT : GetComponent<ThicknessRenderer>().thicknessRT, destination, Material);
    }

    private void OnDisable()
    {
        if (showDepthMaterial)
        {
            DestroyImmediate(showDepthMaterial);
        }
    }

    private Material Material
    {
        get
        {
            // Created on first use, hidden and not saved; OnDisable destroys it, and the next
            // access creates a new one.
            if (showDepthMaterial == null) 
            {
                showDepthMaterial = new Material(shader)
                {
                    hideFlags = HideFlags.HideAndDontSave,
                };
            }

            return showDepthMaterial;
        }
    }
}
