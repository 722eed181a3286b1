/*
 * Component that exposes an elapsed-time value as a public field.
 */
using UnityEngine;
using FactoryIO.Scripting;

public class RunContext : MonoBehaviour
{
    public float ElapsedTime;
}
