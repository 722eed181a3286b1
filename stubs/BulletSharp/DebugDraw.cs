// Stand-in for BulletSharp's DebugDraw: the drawing interface a debug drawer implements. Nothing calls it
// here (no world draws itself), so it draws nothing unless a drawer is called directly.
using System;
using BulletSharp.Math;

namespace BulletSharp
{
    [Flags]
    public enum DebugDrawModes
    {
        None = 0,
        DrawWireframe = 1,
        DrawAabb = 2
    }

    public abstract class DebugDraw : IDisposable
    {
        public abstract DebugDrawModes DebugMode { get; set; }

        public abstract void DrawLine(ref Vector3 from, ref Vector3 to, ref Vector3 color);
        public abstract void Draw3dText(ref Vector3 location, string textString);
        public abstract void ReportErrorWarning(string warningString);

        public virtual void DrawArc(ref Vector3 center, ref Vector3 normal, ref Vector3 axis, float radiusA, float radiusB, float minAngle, float maxAngle, ref Vector3 color, bool drawSect, float stepDegrees)
        {
        }

        public virtual void DrawContactPoint(ref Vector3 pointOnB, ref Vector3 normalOnB, float distance, int lifeTime, ref Vector3 color)
        {
        }

        public virtual void DrawTransform(ref Matrix transform, float orthoLen)
        {
        }

        public virtual void DrawBox(ref Vector3 bbMin, ref Vector3 bbMax, ref Matrix trans, ref Vector3 color)
        {
        }

        public virtual void DrawCylinder(float radius, float halfHeight, int upAxis, ref Matrix transform, ref Vector3 color)
        {
        }

        public virtual void DrawCone(float radius, float height, int upAxis, ref Matrix transform, ref Vector3 color)
        {
        }

        public virtual void DrawSpherePatch(ref Vector3 center, ref Vector3 up, ref Vector3 axis, float radius, float minTh, float maxTh, float minPs, float maxPs, ref Vector3 color)
        {
        }

        public virtual void DrawSpherePatch(ref Vector3 center, ref Vector3 up, ref Vector3 axis, float radius, float minTh, float maxTh, float minPs, float maxPs, ref Vector3 color, float stepDegrees)
        {
        }

        public virtual void DrawSphere(float radius, ref Matrix transform, ref Vector3 color)
        {
        }

        public virtual void DrawCapsule(float radius, float halfHeight, int upAxis, ref Matrix transform, ref Vector3 color)
        {
        }

        public void Dispose()
        {
        }
    }
}
