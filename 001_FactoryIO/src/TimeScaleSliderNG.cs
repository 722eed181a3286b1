/*
 * A horizontal step slider whose integer value runs from -_negativeSteps to _positiveSteps.
 * Pressing or dragging on the background, the track or the thumb turns the touch position into a
 * step. Every frame, UpdateUI recomputes the track fill from the zero point toward the value, and
 * moves the thumb to the end of that fill.
 */
using UnityEngine;

public class TimeScaleSliderNG : UIWidgetContainer {

	// Current value
	private int _value;

	public int value {
		get { return this._value; }
		// Every assignment is clamped, so the press and drag handlers can store out-of-range
		// results from LocalToValue.
		set {
			if(value < -this._negativeSteps)
				value = -this._negativeSteps;
			if(value > this._positiveSteps)
				value = this._positiveSteps;
			this._value = value;
		}
	}

	private Transform _transform;

	public Transform _thumb;
	public UISprite _track;
	public string _trackSpritePos;
	public string _trackSpriteNeg;
	public int _positiveSteps;
	public int _negativeSteps;
	private UIWidget _bg;
	public Vector2 _trackPadding;

	/// <summary>
	/// All three parts route to the same press and drag handlers, so a touch anywhere on the slider
	/// jumps to the step under the pointer. Any part that is not assigned is skipped.
	/// </summary>
	void Awake() {
		this._transform = this.transform;
		this._bg = GetComponent<UIWidget>();

		if(this._bg != null) {
			this._bg.autoResizeBoxCollider = true;
			UIEventListener bg = UIEventListener.Get(this._bg.gameObject);
			bg.onPress += this.OnPressTrack;
			bg.onDrag += this.OnDragTrack;
		}
		if(this._track != null) {
			UIEventListener track = UIEventListener.Get(this._track.gameObject);
			track.onPress += this.OnPressTrack;
			track.onDrag += this.OnDragTrack;
		}
		if(this._thumb != null) {
			UIEventListener thumb = UIEventListener.Get(this._thumb.gameObject);
			thumb.onPress += this.OnPressTrack;
			thumb.onDrag += this.OnDragTrack;
		}

		this.UpdateUI();
	}

	void Update() {
		this.UpdateUI();
	}
	private void OnPressTrack(GameObject go,bool isPressed) {
		if(UICamera.currentScheme == UICamera.ControlScheme.Controller) return;
		this.value = this.ScreenToValue(UICamera.lastTouchPosition);
	}
	private void OnDragTrack(GameObject go,Vector2 delta) {
		if(UICamera.currentScheme == UICamera.ControlScheme.Controller) return;
		this.value = this.ScreenToValue(UICamera.lastTouchPosition);
	}
	/// <summary>
	/// Casts the touch ray onto the slider's own plane. If the ray misses that plane, the current
	/// value is kept.
	/// </summary>
	private int ScreenToValue(Vector2 screenPos) {
		Plane plane = new Plane(this._transform.rotation * Vector3.back,this._transform.position);
		Ray ray = UICamera.currentCamera.ScreenPointToRay(screenPos);

		float dist;
		if(!plane.Raycast(ray,out dist))
			return this.value;

		return this.LocalToValue(this._transform.InverseTransformPoint(ray.GetPoint(dist)));
	}
	/// <summary>
	/// Splits the background width into equal steps measured from its left edge. Example: a width
	/// of 250 with 2+3 steps gives 50 per step, so x=120 rounds 2.4 to 2, and 2-2 yields 0.
	/// </summary>
	private int LocalToValue(Vector2 localPos){
		if(this._bg == null) return this.value;

		Vector3[] corners = this._bg.localCorners;
		Vector3 size = corners[2] - corners[1];

		int steps = this._positiveSteps + this._negativeSteps;
		if(steps == 0) return 0;

		float stepSize = size.x / steps;

		return Mathf.RoundToInt((localPos.x - corners[0].x) / stepSize) - this._negativeSteps;
	}
	/// <summary>
	/// p is the fraction of the width where zero sits. t is the value as a fraction of its own
	/// side, from -1 to 0 when negative and from 0 to 1 otherwise. Example: value -1 with 2
	/// negative steps gives t=-0.5.
	/// </summary>
	private void UpdateUI() {
		bool negative = this.value < 0;
		int total = this._negativeSteps + this._positiveSteps;
		float p = total == 0 ? 0.5f : (float) this._negativeSteps / (float) total;
		float t = (float) this.value / (float) (negative ? this._negativeSteps : this._positiveSteps);

		if(this._track != null) {
			// When negative, the track spans from the left edge to the zero point. Otherwise it
			// spans from the zero point to the right edge, with the padding applied at the outer
			// ends.
			this._track.leftAnchor.Set(negative ? 0 : p,negative ? this._trackPadding.x : 1f);
			this._track.rightAnchor.Set(negative ? p : 1f,negative ? 3 : -this._trackPadding.y);
			this._track.UpdateAnchors();
			// A negative value draws the part from 1+t up to the zero side. A positive value draws
			// from the zero side out to t, so the fill always grows away from zero.
			this._track.drawRegion = negative ? new Vector4(1f + t,0,1,1) : new Vector4(0,0,t,1);
			this._track.spriteName = negative ? this._trackSpriteNeg : this._trackSpritePos;
		}

		if(this._thumb != null && this._track != null) {
			// Track corners are read after UpdateAnchors, so the thumb follows this frame's
			// rectangle. It is placed between the midpoints of the left and right edges, at the
			// end of the drawn fill.
			Vector3[] corners = this._track.worldCorners;
			Vector3 left = Vector3.Lerp(corners[0],corners[1],0.5f);
			Vector3 right = Vector3.Lerp(corners[2],corners[3],0.5f);

			Vector3 thumbPos = Vector3.Lerp(left,right,negative ? 1f + t : t);
			this._thumb.position = thumbPos;
		}
	}
}
