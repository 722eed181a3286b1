using UnityEngine;

[RequireComponent(typeof(LiquidHeightField))]
public class LevelMeter : MonoBehaviour
{
    public Transform level;

    LiquidHeightField _liquid;

    // Use this for initialization
    void Start()
    {
        _liquid = GetComponent<LiquidHeightField>();
    }

    // Update is called once per frame
    void Update()
    {
        // The Y scale is set directly to the average liquid height, so the level mesh is expected
        // to be one unit tall.
        level.localScale = new Vector3(level.localScale.x, (float)_liquid.averageHeight, level.localScale.z);
    }
}
