/*
 * A confirmation dialog with a title, a message and one OK button. Awake finds the three labels
 * under the background. SetNewWindow fills them and clears the OK callback. OkClicked runs from
 * the button or from Enter while the window is visible; it hides the window, then invokes onOk if
 * one is set.
 */
using System;
using UnityEngine;

public class AcknowledgeWindowNG : WindowBaseNG
{
	private UILabel titleLabel;
	private UILabel contentLabel;
	private UILabel okButtonLabel;
	public Action onOk;

	protected override void Awake()
	{
		base.Awake();
		titleLabel = background.transform.Find("TitleLabel").GetComponent<UILabel>();
		contentLabel = background.transform.Find("ContentLabel").GetComponent<UILabel>();
		// The OK label sits on the button object itself, so OkText can resize that same object's
		// BoxCollider.
		okButtonLabel = background.transform.Find("OkButtonContainer").Find("OkButton").GetComponent<UILabel>();
	}

	private void Update()
	{
		// Hide leaves the background active while the hide tween plays, so the check keys on
		// IsVisible, which is false from Hide on.
		if (IsVisible)
		{
			if (cInput.GetKeyDown("enter") || cInput.GetKeyDown("keypad_enter"))
			{
				OkClicked();
			}
		}
	}

	public override void Show()
	{
		background.SetActive(false);
		base.Show();
	}

	public override void Hide()
	{
		background.SetActive(true);
		base.Hide();
	}

	public void SetNewWindow(string titleText, string contentText, string okText)
	{
		TitleText = titleText;
		ContentText = contentText;
		OkText = okText;
		// This drops any callback left from an earlier use, so assign onOk after calling
		// SetNewWindow.
		onOk = null;
	}

	public void OkClicked()
	{
		// Hiding before the callback lets onOk reuse this window, by calling SetNewWindow and
		// Show, without that Show being undone.
		Hide();
		onOk?.Invoke();
	}

	public string TitleText
	{
		get
		{
			return titleLabel.text;
		}
		set
		{
			titleLabel.text = value;
		}
	}

	public string ContentText
	{
		get
		{
			return contentLabel.text;
		}
		set
		{
			contentLabel.text = value;
		}
	}

	public string OkText
	{
		get
		{
			return okButtonLabel.text;
		}
		set
		{
			okButtonLabel.text = value;
			// This refits the button's collider to the new text, so the clickable area follows the
			// label's size.
			NGUITools.UpdateWidgetCollider(okButtonLabel.GetComponent<BoxCollider>());
		}
	}
}
