/*
 * One selectable item: a prefab, its voxel object, a display name, a key and a Used flag. A null
 * prefab gives an entry named "None" with no voxel object.
 */
using UnityEngine;

public class ItemChoice
{
    public GameObject GameObject { get; private set; }
    public VoxelObject VO { get; private set; }
    public string Name { get; private set; }
    public string Key { get; private set; }
    public bool Used { get; set; }

    public ItemChoice(GameObject go, string key)
    {
        GameObject = go;
        VO = go ? go.GetComponent<VoxelObject>() : null;
        Name = go ? go.name : "None";
        Key = key;
        Used = false;
    }
}
