/*
 * Controls a two-renderer grid that can be moved to a given height and is revealed after a delay.
 */
using UnityEngine;

public class GridTool : MonoBehaviour
{
    public Renderer rendererS;
    public Renderer rendererL;
    public float heightOffset = 0.005f;
    public float showTime = 1;

    public void SetHeight(float height)
    {
        transform.position = new Vector3(transform.position.x, height + heightOffset, transform.position.z);
    }

    private void ShowDeferred()
    {
        rendererS.enabled = true;
        rendererL.enabled = true;
    }

    /// <summary>
    /// A reveal already pending is left in place, so repeated calls do not push it back past
    /// showTime seconds.
    /// </summary>
    public void Show()
    {
        if (!IsInvoking("ShowDeferred"))
        {
            Invoke("ShowDeferred", showTime);
        }
    }

    public void Hide()
    {
        // Hide cancels any pending reveal first, so a hide always wins over an earlier Show.
        if (IsInvoking("ShowDeferred"))
        {
            CancelInvoke("ShowDeferred");
        }
        rendererS.enabled = false;
        rendererL.enabled = false;
    }
}
