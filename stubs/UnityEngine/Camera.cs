// Stand-in for the game engine's Camera: nothing is rendered, but the projection is real. The view follows the
// camera's transform (looking down +z, camera space looking down -z), the projection comes from fieldOfView (or
// orthographicSize), the aspect of the screen and the clip planes, or from projectionMatrix when one is set; the
// conversions between world, screen and viewport points and the rays through the screen use them, as documented.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        Matrix4x4? _projection;
        float? _aspect;
        float _fieldOfView = 60f, _near = 0.3f, _far = 1000f, _orthographicSize = 5f;
        bool _orthographic;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => EngineLoop.AllGameObjects()
            .Where(go => go.activeInHierarchy && go.CompareTag("MainCamera"))
            .SelectMany(go => go.GetComponents<Camera>())
            .FirstOrDefault(c => c.isActiveAndEnabled);


        public float fieldOfView { get => _fieldOfView; set => _fieldOfView = value; }
        public float nearClipPlane { get => _near; set => _near = value; }
        public float farClipPlane { get => _far; set => _far = value; }
        public bool orthographic { get => _orthographic; set => _orthographic = value; }
        public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool allowHDR { get; set; } = true;

        /// <summary>The camera draws over the whole screen.</summary>
        static Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        public float aspect
        {
            get
            {
                if (_aspect.HasValue) return _aspect.Value;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set => _aspect = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get => _projection ?? (_orthographic
                ? Matrix4x4.Ortho(-_orthographicSize * aspect, _orthographicSize * aspect, -_orthographicSize, _orthographicSize, _near, _far)
                : Matrix4x4.Perspective(_fieldOfView, aspect, _near, _far));
            set => _projection = value;
        }
        public void ResetProjectionMatrix() => _projection = null;

        /// <summary>World to camera space: the transform's pose without scale, with z turned to look down -z.</summary>
        Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        static Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        /// <summary>The world point at the viewport point whose z is the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 nearView, farView;
            ViewportToViewSpace(position, out nearView, out farView);
            float dz = farView.z - nearView.z;
            float t = dz == 0f ? 0f : (-position.z - nearView.z) / dz;
            Vector3 view = nearView + (farView - nearView) * t;
            return cameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>A ray from the near plane through the viewport point.</summary>
        Ray ViewportPointToRay(Vector3 position)
        {
            ViewportToViewSpace(position, out Vector3 nearView, out Vector3 farView);
            Matrix4x4 toWorld = cameraToWorldMatrix;
            Vector3 nearWorld = toWorld.MultiplyPoint3x4(nearView);
            Vector3 farWorld = toWorld.MultiplyPoint3x4(farView);
            return new Ray(nearWorld, farWorld - nearWorld);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        void ViewportToViewSpace(Vector3 viewport, out Vector3 nearView, out Vector3 farView)
        {
            Matrix4x4 inverse = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
            nearView = inverse.MultiplyPoint(new Vector3(x, y, -1f));
            farView = inverse.MultiplyPoint(new Vector3(x, y, 1f));
        }
    }
}
