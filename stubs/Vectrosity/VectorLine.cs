// Stand-in for the Vectrosity line-drawing library: lines keep their points and settings and are never
// drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Discrete }
    public enum Joins { None }
    public enum EndCap { Both }

    public class VectorLine
    {
        public string name;
        public List<Vector3> points3;
        public Texture texture;
        public float lineWidth;
        public LineType lineType;
        public Joins joins;
        public Material material;
        public Color color = Color.white;
        public float textureScale;
        public Transform drawTransform;
        public string endCap;
        public bool active = true;

        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            points3 = points;
            this.texture = texture;
            lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
        }

        // Asks for the line to be drawn every frame; nothing is drawn here.
        public void Draw3DAuto()
        {
        }

        public static void SetCamera3D(Camera camera)
        {
        }

        // Registers a named end cap made of the given textures; nothing is drawn with it.
        public static void SetEndCap(string name, EndCap capType, float offset, Texture2D lineTexture, params Texture2D[] capTextures)
        {
        }

        public static void Destroy(ref VectorLine line)
        {
            line = null;
        }
    }
}
