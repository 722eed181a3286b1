/*
 * Plays a slice-shader fade-in or fade-out on every renderer under the object. It swaps in an
 * effect material, animates its _SliceAmount in Update, then puts the saved materials and property
 * blocks back. Materialize and DesMaterialize save the current materials, assign the effect and
 * record the start time, and Update calls the matching finish method once the duration has passed.
 * Paused time is added to the start stamp, so it does not shorten the effect. Emitted or produced
 * items are destroyed at the end of a fade-out and decrement the scene's item count when
 * destroyed; others are only deactivated.
 */
using UnityEngine;
using FactoryIO.Scripting;

public class MaterializedItem : MonoBehaviour
{
    private Renderer[] _renderers;
    private Material[] _originalMaterials;
    private MaterialPropertyBlock[] _originalProperties;
    private float _timeStamp = 0f;
    private bool _awoke;
    private float _materializeTime;
    private float _desMaterializeTime;

    public bool Materializing { get; set; }
    public bool DesMaterializing { get; set; }

    public bool WasEmitted { get; set; }
    public bool WasProduced { get; set; }

    FactoryIO.Scripting.Scene _scene;

    private void Awake()
    {
        // The guard lets Materialize and DesMaterialize run the setup when called before Unity's
        // Awake, without it happening twice.
        if (_awoke) return;

        _awoke = true;

        _scene = GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.Scene>();
  
        _renderers = GetComponentsInChildren<Renderer>();

        _originalMaterials = new Material[_renderers.Length];
        _originalProperties = new MaterialPropertyBlock[_renderers.Length];
        for (int i = 0; i < _renderers.Length; i++)
        {
            // Only renderers that already carry a property block get one saved and restored; the
            // rest keep a null entry and are skipped.
            if (_renderers[i].HasPropertyBlock())
            {
                _originalProperties[i] = new MaterialPropertyBlock();
            }
        }

        SaveOriginalMaterials();
    }

    private void SaveOriginalMaterials()
    {
        for (int i = 0; i < _renderers.Length; i++)
        {

            // Reading sharedMaterial saves the material without creating a per-renderer copy.
            _originalMaterials[i] = _renderers[i].sharedMaterial;
            if (_originalProperties[i] != null)
            {
                _renderers[i].GetPropertyBlock(_originalProperties[i]);
            }
        }
    }

    private void ResetOriginalMaterials()
    {
        for (var i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].sharedMaterial = _originalMaterials[i];
            if (_originalProperties[i] != null)
            {
                _renderers[i].SetPropertyBlock(_originalProperties[i]);
            }
        }
    }

    private void DestroyClonedMaterials()
    {
        for (int i = 0; i < _renderers.Length; i++)
        	if(_renderers[i])
			{ 
				// A shared material that differs from the saved one means the renderer holds an
				// effect copy, which is destroyed so it does not outlive the effect; destroyed
				// renderers test false and are skipped.
				if (_renderers[i].sharedMaterial != _originalMaterials[i])
					Destroy(_renderers[i].material);
			}
    }

    private void Update()
    {
        if (_scene.Paused)
        {
            // Moving the start forward by the frame time freezes progress while paused.
            _timeStamp += Time.deltaTime;
            return;
        }

        const float initialSliceOffset = 0.45f;
        const float sliceMaxOffset = 0.22f;
        
        if (DesMaterializing)
        {
            if (Time.time > _timeStamp + _desMaterializeTime)
            {
                DesMaterializeFinished();
            }
            else
            {
                // Fade-out raises the slice linearly from 0.45 to 0.67 over the duration.
                float amount = initialSliceOffset + (Time.time - _timeStamp) / _desMaterializeTime * sliceMaxOffset;
                // Reading .material gives each renderer its own copy, which DestroyClonedMaterials
                // later frees.
                for (int r = 0; r < _renderers.Length; r++) _renderers[r].material.SetFloat("_SliceAmount", amount);
            }
        }
        else if (Materializing)
        {
            if (Time.time > _timeStamp + _materializeTime)
            {
                MaterializeFinished();
            }
            else
            {
                // Fade-in lowers the slice from 0.7 to 0.48; halfway through a 1 s fade-in gives
                // 0.7 - 0.5 * 0.22 = 0.59.
                float amount = 0.7f - (Time.time - _timeStamp) / _materializeTime * sliceMaxOffset;
                for (int r = 0; r < _renderers.Length; r++) _renderers[r].material.SetFloat("_SliceAmount", amount);
            }
        }
    }
    
    private void OnDestroy()
    {
        DestroyClonedMaterials();
        // Balances the increment made when the item was spawned.
        if (WasEmitted || WasProduced)
            _scene.CurrentItemCount--;
    }

    private void MaterializeFinished()
    {
        DestroyClonedMaterials();
        ResetOriginalMaterials();
        Materializing = false;
    }

    private void DesMaterializeFinished()
    {
        DestroyClonedMaterials();
        ResetOriginalMaterials();
        DesMaterializing = false;

        // Emitted or produced items are removed for good; other objects are hidden so they can be
        // shown again.
        if (WasEmitted || WasProduced)
            Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }

    public void Materialize(Material materializeMaterial, float duration)
    {
        if (!_awoke) Awake();

        // Copies left by an effect that was cut short are destroyed and its originals put back
        // first, and the materials in use are then saved as the originals to restore later.
        DestroyClonedMaterials();
        if (Materializing || DesMaterializing) ResetOriginalMaterials();
        SaveOriginalMaterials();

        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].sharedMaterial = materializeMaterial;
            // The effect copy takes the original's texture and colour so the item keeps its look
            // while slicing in from 1.
            _renderers[i].material.mainTexture = _originalMaterials[i].mainTexture;
            _renderers[i].material.color = _originalMaterials[i].color;
            _renderers[i].material.SetFloat("_SliceAmount", 1f);
        }
        _timeStamp = Time.time;
        _materializeTime = duration;
        Materializing = true;
        DesMaterializing = false;
    }
    
    public void DesMaterialize(Material desMaterializeMaterial, float duration)
    {
        if (!_awoke) Awake();

        DestroyClonedMaterials();
        if (Materializing || DesMaterializing) ResetOriginalMaterials();
        SaveOriginalMaterials();
        
        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].sharedMaterial = desMaterializeMaterial;
            // Only the texture is carried over; the colour stays that of the fade-out material.
            _renderers[i].material.mainTexture = _originalMaterials[i].mainTexture;
        }
        _timeStamp = Time.time;
        _desMaterializeTime = duration;
        Materializing = false;
        DesMaterializing = true;

    }
    
    /// <summary>
    /// Ends any running effect at once: emitted or produced items are destroyed, and others get
    /// their original materials back.
    /// </summary>
    public void Reset()
    {
        if (WasEmitted || WasProduced)
        {
            DesMaterializeFinished();
        }
        else
        {
            MaterializeFinished();
        }

        DesMaterializing = false;
        Materializing = false;
    }
}
