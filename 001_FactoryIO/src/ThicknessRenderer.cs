/*
 * Renders every registered liquid mesh after the camera has drawn. First it draws their front
 * depth into frontDepthRT with pass 0 of the depth material. It then renders into thicknessRT with
 * passes 0 and 1, with frontDepthRT bound as _MainTex. LiquidHeightField registers its transform
 * through Add and later samples thicknessRT, and disables this component once Count drops to zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThicknessRenderer : MonoBehaviour
{
    public int downsample = 1;
    public Shader depthShader;
    public RenderTexture frontDepthRT;
    public RenderTexture thicknessRT;

    private List<Transform> _transforms = new List<Transform>();
    private List<Mesh> _meshes = new List<Mesh>();
    private Material _depthMaterial;

    private void Start()
    {
        // Textures not assigned in the inspector are created at screen size divided by downsample,
        // using integer division, with a 16-bit depth buffer.
        if (frontDepthRT == null)
        {
            frontDepthRT = new RenderTexture(Screen.width / downsample, Screen.height / downsample, 16,
                RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        }

        if (thicknessRT == null)
        {
            thicknessRT = new RenderTexture(Screen.width / downsample, Screen.height / downsample, 16,
                RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        }
    }

    public void Add(Transform transform)
    {
        // Ignores repeats so each mesh is drawn once; _meshes is kept index-aligned with
        // _transforms.
        if (_transforms.Contains(transform)) return;

        var mesh = transform.GetComponent<MeshFilter>().mesh;

        _transforms.Add(transform);
        _meshes.Add(mesh);
    }

    public void Remove(Transform transform)
    {
        if (_transforms.Contains(transform))
        {
            // The index is read before removal so the matching mesh entry can be removed from the
            // parallel list.
            var index = _transforms.IndexOf(transform);
            _transforms.Remove(transform);
            _meshes.RemoveAt(index);
        }
    }

    private void OnPostRender()
    {
        if (_transforms.Count > 0)
        {
            var oldRenderTarget = RenderTexture.active;

            RenderTexture.active = frontDepthRT;
            // Cleared to (0, 0, 1, 0) so pixels without liquid hold that value when the thickness
            // passes read it.
            GL.Clear(true, true, new Color(0, 0, 1, 0));
            DepthMaterial.SetPass(0);
            for (int i = 0; i < _transforms.Count; ++i)
            {
                Graphics.DrawMeshNow(_meshes[i], _transforms[i].localToWorldMatrix);
            }

            RenderTexture.active = oldRenderTarget;
            RenderTexture.active = thicknessRT;
            GL.Clear(true, true, new Color(0, 0, 0, 0));
            DepthMaterial.SetPass(0);
            DepthMaterial.SetTexture("_MainTex", frontDepthRT);
            for (int i = 0; i < _transforms.Count; ++i)
            {
                Graphics.DrawMeshNow(_meshes[i], _transforms[i].localToWorldMatrix);
            }

            // The second pass draws the same meshes again into thicknessRT, and the original
            // render target is restored afterwards.
            DepthMaterial.SetPass(1);
            DepthMaterial.SetTexture("_MainTex", frontDepthRT);
            for (int i = 0; i < _transforms.Count; ++i)
            {
                Graphics.DrawMeshNow(_meshes[i], _transforms[i].localToWorldMatrix);
            }

            RenderTexture.active = oldRenderTarget;
        }
    }

    private void OnDisable()
    {
        if (_depthMaterial)
        {
            DestroyImmediate(_depthMaterial);
        }
    }

    /// <summary>
    /// Created on first use and hidden from saving; OnDisable destroys it, and the next access
    /// creates a new one.
    /// </summary>
    private Material DepthMaterial
    {
        get
        {
            if (_depthMaterial == null)
            {
                _depthMaterial = new Material(depthShader)
                {
                    hideFlags = HideFlags.HideAndDontSave,
                };
            }

            return _depthMaterial;
        }
    }

    public int Count => _transforms.Count;
}
