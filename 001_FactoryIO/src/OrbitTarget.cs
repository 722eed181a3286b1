using UnityEngine;
using UnityEngine.Events;

public class OrbitTarget : MonoBehaviour
{
	public float maxSize = 2;

	Camera mainCamera;
	// Use this for initialization
	void Awake () {
		// Camera.main is cached once here, so a camera swapped in later is not followed.
		mainCamera = Camera.main;
	}
	void OnEnable()
	{
		UpdateScale();
	}
	// Update is called once per frame
	void  Update () 
	{
		UpdateScale();
	}

	void UpdateScale()
	{
		// Scale follows camera distance up to maxSize, so the marker keeps a near-constant screen
		// size when close and stops growing past that distance; at 5 units away with maxSize 2 the
		// scale is 2.
		var size = Mathf.Clamp(Vector3.Distance(transform.position, mainCamera.transform.position),0,maxSize);
		transform.localScale = new Vector3(size,size,size);
	}
}
