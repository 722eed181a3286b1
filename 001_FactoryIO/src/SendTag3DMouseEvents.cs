/*
 * Forwards Unity's mouse callbacks on this object's collider to the assigned Tag3D, with one call
 * per event.
 */
using UnityEngine;

public class SendTag3DMouseEvents : MonoBehaviour
{
    public Tag3D tag3D;
    
    private void OnMouseEnter()
    {
        tag3D.OnPointerEnter();
    }

    private void OnMouseExit()
    {
        tag3D.OnPointerExit();
    }

    private void OnMouseDown()
    {
        tag3D.OnPointerDown();
    }

    private void OnMouseOver()
    {
        tag3D.OnPointerOver();
    }
}
