using UnityEngine;

/// <summary>
/// The building around the scene (the object tagged "Environment"): the planes the cameras keep within (limits,
/// each facing into the building) and whether it is drawn.
/// </summary>
public class EnvironmentObject : MonoBehaviour
{
    public Transform[] limits;

    private bool _visible = true;

    public bool Visible
    {
        get { return _visible; }
        set
        {
            _visible = value;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
                r.enabled = value;
        }
    }
}
