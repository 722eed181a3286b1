/*
 * Answers NGUI's OnTooltip message by showing this object's tooltip text, localized by key unless
 * dontLocalize is set, or by hiding it when show is false. Empty or null text returns before the
 * tooltip is touched.
 */
using UnityEngine;

public class TooltipTriggerNG : MonoBehaviour {

	private const int lineLength = 60;

	public string tooltipMessage;
	public bool dontLocalize = false;

	void OnTooltip(bool show) {
		string text = this.dontLocalize ? this.tooltipMessage : Localization.Get(this.tooltipMessage);
		if(string.IsNullOrEmpty(text))return;
		// Text up to 60 characters is shown as is. The label's own Wrap then re-wraps the original
		// text, and that result replaces what was just shown.
		string wrappedtext = text.Length > lineLength ? WrapText(text) : text;
		UITooltip.ShowText(show ? wrappedtext : null);
		UITooltip.Text.Wrap(text,out wrappedtext);
		UITooltip.ShowText(show ? wrappedtext : null);
	}

	/// <summary>
	/// Cuts the text into 60-character lines, and the last line takes all the remaining characters.
	/// Example: 150 characters give div=2, so 0 to 59, a line break, then 60 to 149. 90 characters
	/// give div=1 and come back unchanged.
	/// </summary>
	private string WrapText(string text) {
		int div = text.Length / lineLength;
		string result = string.Empty;

		for(int i = 0;i < div;i++) {
			if(i == div - 1)
				result += text.Substring(i * lineLength,text.Length - lineLength * i);
			else
				result += text.Substring(i * lineLength,lineLength) + "\r\n";
		}
		return result;
	}
}
