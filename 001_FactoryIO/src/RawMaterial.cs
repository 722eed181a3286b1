/*
 * Transportable item adding no behaviour of its own.
 */
using BulletSharp;
using UnityEngine;

public class RawMaterial : Transportables
{ 
} 
