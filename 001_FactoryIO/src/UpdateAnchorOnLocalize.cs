/*
 * Resets the attached UIRect's anchors at Start and whenever the OnLocalize message arrives.
 */
using UnityEngine;

public class UpdateAnchorOnLocalize : MonoBehaviour {

	void Start() {
		this.OnLocalize();
	}

	void OnLocalize() {
		var uirect = this.GetComponent<UIRect>();
		if(uirect != null) {
			uirect.ResetAnchors();
		}
	}
}
