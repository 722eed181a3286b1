using UnityEngine;

/// <summary>
/// Hides the sections of the building (walls, each facing into it) that the main camera looks at from outside, and
/// shows them again when disabled; the camera manager enables it for the orbit camera only.
/// </summary>
public class EnvironmentSectionHider : MonoBehaviour
{
    public Renderer[] sections;

    private EnvironmentObject _environment;

    private void Awake()
    {
        _environment = GetComponent<EnvironmentObject>();
    }

    private void LateUpdate()
    {
        Camera camera = Camera.main;
        if (camera == null)
            return;

        Vector3 eye = camera.transform.position;
        foreach (Renderer section in sections)
            section.enabled = _environment.Visible && Vector3.Dot(eye - section.transform.position, section.transform.forward) >= 0f;
    }

    private void OnDisable()
    {
        foreach (Renderer section in sections)
            section.enabled = _environment.Visible;
    }
}
