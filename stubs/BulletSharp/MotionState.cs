// Stand-in for BulletSharp's motion states: the link through which a world reads a kinematic body's pose
// and hands a moving body's pose back after each step.
using System;
using BulletSharp.Math;

namespace BulletSharp
{
    public abstract class MotionState : IDisposable
    {
        public abstract void GetWorldTransform(out Matrix worldTrans);
        public abstract void SetWorldTransform(ref Matrix worldTrans);

        public Matrix WorldTransform
        {
            get
            {
                GetWorldTransform(out Matrix m);
                return m;
            }
            set => SetWorldTransform(ref value);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class DefaultMotionState : MotionState
    {
        public DefaultMotionState(Matrix startTrans)
        {
            GraphicsWorldTrans = startTrans;
        }

        public Matrix GraphicsWorldTrans { get; set; }

        public override void GetWorldTransform(out Matrix worldTrans) => worldTrans = GraphicsWorldTrans;
        public override void SetWorldTransform(ref Matrix worldTrans) => GraphicsWorldTrans = worldTrans;
    }
}
