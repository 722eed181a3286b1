/*
 * Yes/No confirmation window. SetNewWindow sets the title, content and both button texts, and
 * clears onYes and onNo, so a caller assigns callbacks afterwards. Each click handler hides the
 * window before invoking its callback, so the callback can reopen or replace the window. Unlike
 * the acknowledge window, this one has no keyboard shortcut.
 */
using System;
using UnityEngine;

public class ConfirmationWindowNG : WindowBaseNG
{
	private UILabel titleLabel;
	private UILabel contentLabel;
	private UILabel yesButtonLabel;
	private UILabel noButtonLabel;
	public Action onYes;
	public Action onNo;

	protected override void Awake()
	{
		base.Awake();
		titleLabel = background.transform.Find("TitleLabel").GetComponent<UILabel>();
		contentLabel = background.transform.Find("ContentLabel").GetComponent<UILabel>();
		yesButtonLabel = background.transform.Find("YesButtonContainer").Find("YesButton").GetComponent<UILabel>();
		noButtonLabel = background.transform.Find("NoButtonContainer").Find("NoButton").GetComponent<UILabel>();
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

	/// <summary>
	/// Any handlers from the previous use are dropped here. A click with no callback assigned just
	/// closes the window.
	/// </summary>
	public void SetNewWindow(string titleText, string contentText, string yesText, string noText)
	{
		TitleText = titleText;
		ContentText = contentText;
		YesText = yesText;
		NoText = noText;
		onYes = null;
		onNo = null;
	}

	/// <summary>
	/// Hiding happens before the callback, so a callback that shows this window again is not
	/// undone.
	/// </summary>
	public void YesClicked()
	{
		Hide();
		onYes?.Invoke();
	}

	public void NoClicked()
	{
		Hide();
		onNo?.Invoke();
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

	public string YesText
	{
		get
		{
			return yesButtonLabel.text;
		}
		// After a text change the collider is refitted, so the button's hit area matches the new
		// label size.
		set
		{
			yesButtonLabel.text = value;
			NGUITools.UpdateWidgetCollider(yesButtonLabel.GetComponent<BoxCollider>());
		}
	}

	public string NoText
	{
		get
		{
			return noButtonLabel.text;
		}
		set
		{
			noButtonLabel.text = value;
			NGUITools.UpdateWidgetCollider(noButtonLabel.GetComponent<BoxCollider>());
		}
	}
}
