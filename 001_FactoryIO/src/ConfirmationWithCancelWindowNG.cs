/*
 * Three-choice confirmation window with Yes, No and Cancel. SetNewWindow fills all five labels and
 * resets all three callbacks to null. Each click handler hides the window and then invokes only
 * its own callback, so a missing callback means the click simply closes the window. The
 * button-text setters refit each button's collider to the new text.
 */
using System;
using UnityEngine;

public class ConfirmationWithCancelWindowNG : WindowBaseNG
{
	private UILabel titleLabel;
	private UILabel contentLabel;
	private UILabel yesButtonLabel;
	private UILabel noButtonLabel;
	private UILabel cancelButtonLabel;
	public Action onYes;
	public Action onNo;
	public Action onCancel;

	protected override void Awake()
	{
		base.Awake();
		titleLabel = background.transform.Find("TitleLabel").GetComponent<UILabel>();
		contentLabel = background.transform.Find("ContentLabel").GetComponent<UILabel>();
		yesButtonLabel = background.transform.Find("YesButtonContainer").Find("YesButton").GetComponent<UILabel>();
		noButtonLabel = background.transform.Find("NoButtonContainer").Find("NoButton").GetComponent<UILabel>();
		cancelButtonLabel = background.transform.Find("CancelButtonContainer").Find("CancelButton").GetComponent<UILabel>();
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
	/// All three callbacks are reset, so a caller must set them after this call. Otherwise a click
	/// runs no action.
	/// </summary>
	public void SetNewWindow(string titleText, string contentText, string yesText, string noText, string cancelText)
	{
		TitleText = titleText;
		ContentText = contentText;
		YesText = yesText;
		NoText = noText;
		CancelText = cancelText;
		onYes = null;
		onNo = null;
		onCancel = null;
	}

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

	/// <summary>
	/// Cancel behaves the same way as Yes and No: hide first, then the optional onCancel.
	/// </summary>
	public void CancelClicked()
	{
		Hide();
		onCancel?.Invoke();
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

	public string CancelText
	{
		get
		{
			return cancelButtonLabel.text;
		}
		// The collider is resized to the new text so the Cancel button's hit area stays aligned
		// with its label.
		set
		{
			cancelButtonLabel.text = value;
			NGUITools.UpdateWidgetCollider(cancelButtonLabel.GetComponent<BoxCollider>());
		}
	}
}
