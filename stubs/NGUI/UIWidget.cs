// Stand-in for NGUI's UIWidget: a rectangle with size, depth and colour, kept as values. Corners are
// computed around the transform's origin (pivot at the centre); nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    int _width = 100;
    int _height = 100;
    public Color color = Color.white;
    public bool autoResizeBoxCollider;

    public int depth { get; set; }

    public int width
    {
        get => _width;
        set
        {
            _width = Mathf.Max(value, 2);
            if (autoResizeBoxCollider) ResizeCollider();
        }
    }

    public int height
    {
        get => _height;
        set
        {
            _height = Mathf.Max(value, 2);
            if (autoResizeBoxCollider) ResizeCollider();
        }
    }

    public override float alpha
    {
        get => color.a;
        set => color.a = value;
    }

    // Bottom-left, top-left, top-right, bottom-right in the widget's own space.
    public Vector3[] localCorners
    {
        get
        {
            float x = _width * 0.5f, y = _height * 0.5f;
            return new[] { new Vector3(-x, -y, 0f), new Vector3(-x, y, 0f), new Vector3(x, y, 0f), new Vector3(x, -y, 0f) };
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] corners = localCorners;
            for (int i = 0; i < corners.Length; i++) corners[i] = transform.TransformPoint(corners[i]);
            return corners;
        }
    }

    // Fits the box collider on the same object to the widget's rectangle.
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        box.center = Vector3.zero;
        box.size = new Vector3(_width, _height, box.size.z);
    }
}
