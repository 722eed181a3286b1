/*
 * A popup panel for choosing the scene's time scale from a sorted list of preset multipliers, with
 * the slider's range counted in steps below and above the first step of at least 1x. The panel
 * appears when its button is hovered and time scaling is on, and it hides in Update once the mouse
 * leaves the button and panel with the left button released. MouseOverButtonOrPanel does the hit
 * test that both Update and ButtonToggled rely on.
 */
using System;
using FactoryIO.Scripting;
using UnityEngine;
using Input = UnityEngine.Input;

public class TimeScalePanelNG : MonoBehaviour {

	public UIButton _button;
	public float[] _steps = new float[] { 0.1f, 0.5f, 1.0f, 2.0f, 3.0f, 4.0f };

	private UISprite _buttonBG;
	private UISprite _panelBG;
	private TimeScaleSliderNG _slider;

	private SceneProxy _sceneProxy;
	private int _neutralIndex = -1;
	private bool _first = true;

	void Awake(){
		this._panelBG = GetComponent<UISprite>();
		this._buttonBG = this._button.GetComponent<UISprite>();

		GameObject scripting = GameObject.FindWithTag("Scripting");
		this._sceneProxy = new SceneProxy(scripting.GetComponent<Scene>());

		this._slider = this.transform.Find("Slider").GetComponent<TimeScaleSliderNG>();
		//index into steps closest to 1x
		Array.Sort(this._steps);
		while(this._neutralIndex < this._steps.Length - 1 && this._steps[++this._neutralIndex] < 1);
		this._slider._negativeSteps = this._neutralIndex;
		this._slider._positiveSteps = this._steps.Length - this._neutralIndex - 1;
	}

	void Update() {
		// Disable the panel when de buttons and the panel are not pressed
		if(!MouseOverButtonOrPanel() && !Input.GetMouseButton(0))
			NGUITools.SetActive(this.gameObject,false);
	}

	public void ButtonToggled() {
		if(this._first) {
			NGUITools.SetActive(this.gameObject,true);
			this._first = false;
		}
		bool isActive = UIToggle.current.value && MouseOverButtonOrPanel();
		NGUITools.SetActive(this.gameObject,isActive);
	}

	public void ButtonHovered() {
		// Enable the panel when de buttons is hovered, and TS is active
		if(UIButton.current.isHover && this._sceneProxy != null && this._sceneProxy.apply_time_scale)
			NGUITools.SetActive(this.gameObject,true);
	}

	public int TimeScaleIndex {
		get {
			if(this._sceneProxy == null)
				return 0;
			float ts = this._sceneProxy.time_scale;
			for(int i = 0; i < this._steps.Length - 1;i++){
				// Snaps to the nearest step by midpoints: 1.4 is below 1.5, so i is 2 and the
				// index is 0. 2.6 first fits below 3.5, giving 1.
				if(ts < (this._steps[i] + this._steps[i + 1]) / 2.0f)
					return i - this._neutralIndex;
			}
			return this._steps.Length - 1 - this._neutralIndex;
		}
		set {
			if(this._sceneProxy == null)
				return;
			var index = value + this._neutralIndex;
			// Out-of-range indices clamp to the ends of the step array.
			if (index < 0)
				index = 0;
			if (index > this._steps.Length - 1)
				index = this._steps.Length - 1;
			this._sceneProxy.time_scale = this._steps[index];
		}
	}

	public bool MouseOverButtonOrPanel() {
		if(UICamera.currentCamera == null)
			return false;
		Bounds bounds = new Bounds();
		// The bounds start inverted so the first corner sets them. If neither sprite exists,
		// Contains returns false.
		bounds.SetMinMax(new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue),new Vector3(Single.MinValue, Single.MinValue, Single.MinValue));
		if(this._panelBG != null) {
			Vector3[] panelCorners = this._panelBG.worldCorners;
			for(int i = 0; i < panelCorners.Length; i++)
				bounds.Encapsulate(panelCorners[i]);
		}
		if(this._buttonBG != null) {
			Vector3[] buttonCorners = this._buttonBG.worldCorners;
			for(int i = 0; i < buttonCorners.Length; i++)
				bounds.Encapsulate(buttonCorners[i]);
		}
		Vector3 v = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
		return bounds.Contains(v);
	}
}
