// Stand-in for BulletSharp.Math.Quaternion: a rotation quaternion (X, Y, Z vector part, W scalar part).
using System;
using System.Globalization;

namespace BulletSharp.Math
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static Quaternion Identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion RotationAxis(Vector3 axis, float angle)
        {
            Vector3 n = Vector3.Normalize(axis);
            float s = (float)System.Math.Sin(angle * 0.5f);
            return new Quaternion(n.X * s, n.Y * s, n.Z * s, (float)System.Math.Cos(angle * 0.5f));
        }

        // The rotation of a matrix whose rows 1-3 are the rotated axes; a scale in the rows is ignored.
        public static Quaternion RotationMatrix(Matrix matrix)
        {
            Matrix m = matrix.RigidPart;
            // r[i, j] is the column-vector rotation, the transpose of the row-vector matrix.
            float r00 = m.M11, r01 = m.M21, r02 = m.M31;
            float r10 = m.M12, r11 = m.M22, r12 = m.M32;
            float r20 = m.M13, r21 = m.M23, r22 = m.M33;
            float trace = r00 + r11 + r22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)System.Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((r21 - r12) / s, (r02 - r20) / s, (r10 - r01) / s, 0.25f * s);
            }
            else if (r00 > r11 && r00 > r22)
            {
                float s = (float)System.Math.Sqrt(1f + r00 - r11 - r22) * 2f;
                q = new Quaternion(0.25f * s, (r01 + r10) / s, (r02 + r20) / s, (r21 - r12) / s);
            }
            else if (r11 > r22)
            {
                float s = (float)System.Math.Sqrt(1f + r11 - r00 - r22) * 2f;
                q = new Quaternion((r01 + r10) / s, 0.25f * s, (r12 + r21) / s, (r02 - r20) / s);
            }
            else
            {
                float s = (float)System.Math.Sqrt(1f + r22 - r00 - r11) * 2f;
                q = new Quaternion((r02 + r20) / s, (r12 + r21) / s, 0.25f * s, (r10 - r01) / s);
            }
            q.Normalize();
            return q;
        }

        public void Normalize()
        {
            float l = (float)System.Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            if (l > 0f)
            {
                X /= l; Y /= l; Z /= l; W /= l;
            }
            else
            {
                this = Identity;
            }
        }

        // The rotation b followed by the rotation a.
        internal static Quaternion Concatenate(Quaternion a, Quaternion b) => new Quaternion(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
            a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        internal Quaternion Conjugate => new Quaternion(-X, -Y, -Z, W);

        // The rotation as a vector along its axis, as long as its angle in radians (the shorter way round).
        internal Vector3 RotationVector
        {
            get
            {
                Quaternion q = this;
                q.Normalize();
                if (q.W < 0f)
                {
                    q = new Quaternion(-q.X, -q.Y, -q.Z, -q.W);
                }
                var v = new Vector3(q.X, q.Y, q.Z);
                float s = v.Length;
                if (s < 1E-9f)
                {
                    return v * 2f;
                }
                float angle = 2f * (float)System.Math.Atan2(s, q.W);
                return v * (angle / s);
            }
        }

        public static bool operator ==(Quaternion a, Quaternion b) => a.Equals(b);
        public static bool operator !=(Quaternion a, Quaternion b) => !a.Equals(b);

        public bool Equals(Quaternion other) => X == other.X && Y == other.Y && Z == other.Z && W == other.W;
        public override bool Equals(object obj) => obj is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "X:{0} Y:{1} Z:{2} W:{3}", X, Y, Z, W);
    }
}
