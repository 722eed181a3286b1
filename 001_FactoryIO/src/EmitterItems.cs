/*
 * Asset listing part and base prefabs. ItemChoices turns each list position into a bit index.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Emitter Item List", order = 2000)]
public class EmitterItems : ScriptableObject
{
    public List<GameObject> parts = new List<GameObject>();
    public List<GameObject> bases = new List<GameObject>();
}
