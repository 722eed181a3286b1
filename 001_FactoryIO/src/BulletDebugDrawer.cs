using AOT;
using BulletSharp;
using BulletSharp.Math;
using UnityEngine;
using Vector3 = BulletSharp.Math.Vector3;

public class BulletDebugDrawer : DebugDraw
{
    private DebugDrawModes _mode;
    public BulletDebugDrawer()
    {
    }

    public override DebugDrawModes DebugMode { get => _mode; set => _mode = value; }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawLineUnmanagedDelegate))]
    #endif
    public override void DrawLine(ref Vector3 from, ref Vector3 to, ref Vector3 color)
    {
        ShapesDrawer.DrawDebugLine(from.ToUnityVector3(), to.ToUnityVector3(), color.ToColor());
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawArcUnmanagedDelegate))]
    #endif
    public override void DrawArc(ref Vector3 center, ref Vector3 normal, ref Vector3 axis, float radiusA, float radiusB, float minAngle, float maxAngle, ref Vector3 color, bool drawSect, float stepDegrees)
    {
        ShapesDrawer.DrawArc(center.ToUnityVector3(), normal.ToUnityVector3(), axis.ToUnityVector3(), radiusA, radiusB, minAngle, maxAngle, color.ToColor(), drawSect, stepDegrees, ShapesDrawer.DrawDebugLine);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawContactPointUnmanagedDelegate))]
    #endif
    public override void DrawContactPoint(ref Vector3 pointOnB, ref Vector3 normalOnB, float distance, int lifeTime, ref Vector3 color)
    {
        var toPoint = pointOnB + normalOnB * 0.125f;
        DrawLine(ref pointOnB, ref toPoint, ref color);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawTransformUnmanagedDelegate))]
    #endif
    public override void DrawTransform(ref Matrix transformMatrix, float orthoLen)
    {
        ShapesDrawer.DrawTransform(transformMatrix.ToUnityMatrix(), orthoLen, ShapesDrawer.DrawDebugLine);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawBoxUnmanagedDelegate))]
    #endif
    public override void DrawBox(ref Vector3 bbMin, ref Vector3 bbMax, ref Matrix transformMatrix, ref Vector3 color)
    {
        ShapesDrawer.DrawBox(bbMin.ToUnityVector3(), bbMax.ToUnityVector3(), transformMatrix.ToUnityMatrix(), color.ToColor(), ShapesDrawer.DrawDebugLine);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawCylinderUnmanagedDelegate))]
    #endif
    public override void DrawCylinder(float radius, float halfHeight, int upAxis, ref Matrix transformMatrix, ref Vector3 color)
    { 
        ShapesDrawer.DrawCylinder(radius, halfHeight, upAxis, transformMatrix.ToUnityMatrix(), color.ToColor(), ShapesDrawer.DrawDebugLine);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawConeUnmanagedDelegate))]
    #endif
    public override void DrawCone(float radius, float height, int upAxis, ref Matrix transformMatrix, ref Vector3 color)
    {
        ShapesDrawer.DrawCone(radius, height, upAxis, transformMatrix.ToUnityMatrix(), color.ToColor(), ShapesDrawer.DrawDebugLine);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawSpherePatchUnmanagedDelegate))]
    #endif
    public override void DrawSpherePatch(ref Vector3 center, ref Vector3 up, ref Vector3 axis, float radius, float minTh, float maxTh, float minPs, float maxPs, ref Vector3 color)
    {
        DrawSpherePatch(ref center, ref up, ref axis, radius, minTh, maxTh, minPs, maxPs, ref color, 20f);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawSpherePatchUnmanagedDelegate))]
    #endif
    public override void DrawSpherePatch(ref Vector3 center, ref Vector3 up, ref Vector3 axis, float radius, float minTh, float maxTh, float minPs, float maxPs, ref Vector3 color, float stepDegrees)
    { 
        ShapesDrawer.DrawSpherePatch(center.ToUnityVector3(), up.ToUnityVector3(), axis.ToUnityVector3(), radius, minTh, maxTh, minPs, maxPs, color.ToColor(), stepDegrees, ShapesDrawer.DrawDebugLine);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawSphereUnmanagedDelegate))]
    #endif
    public override void DrawSphere(float radius, ref Matrix transformMatrix, ref Vector3 color)
    { 
        ShapesDrawer.DrawSphere(radius, transformMatrix.ToUnityMatrix(), color.ToColor(), ShapesDrawer.DrawDebugLine);
    }
    
    #if NET_STANDARD
    [MonoPInvokeCallback(typeof(DebugDraw.DrawCapsuleUnmanagedDelegate))]
    #endif
    public override void DrawCapsule(float radius, float halfHeight, int upAxis, ref Matrix transformMatrix, ref Vector3 color)
    {
        ShapesDrawer.DrawCapsule(radius, halfHeight, upAxis, transformMatrix.ToUnityMatrix(), color.ToColor(), ShapesDrawer.DrawDebugLine);
    }

    public override void Draw3dText(ref Vector3 location, string textString)
    {
    }

    public override void ReportErrorWarning(string warningString)
    {
        Debug.LogWarning(warningString);
    }
}
