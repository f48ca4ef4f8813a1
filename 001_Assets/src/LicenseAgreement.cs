/*
 * Shows a license window at start when the agreement has not been accepted yet and an entry in
 * licenses matches the current Version, pointing the scroll view at that entry's content. Ok
 * stores acceptance in PlayerSettings and hides the window. EnableOk keeps the OK button
 * interactable only while the toggle is on.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[Serializable]
public class LicenseCaption
{
	public Version languageName;
	public RectTransform objectWithLicense;
}

public class LicenseAgreement : MonoBehaviour
{
	public static LicenseAgreement Instance { get; protected set; }

	[SerializeField] protected GameObject window;
	[SerializeField] protected Button okButton;
	public LicenseCaption[] licenses;
	[SerializeField] protected Toggle _toggle;
	public ScrollRect scrollRect;

	/// <summary>
	/// Each Awake overwrites Instance; JapanLicenseAgreement overrides this to register itself
	/// instead.
	/// </summary>
	protected virtual void Awake()
	{
		Instance = this;
	}

	public bool Showed
	{
		get{ return window.activeSelf; }
	}

	void Start()
	{
		bool agreementAccepted = PlayerSettings.GetLicenseAgreementAccepted();
		Debug.Log("Agreement accepted is: " + agreementAccepted);

		if (!agreementAccepted)
		{
			SetRectContent();
		}
	}
	private void SetRectContent()
	{
		foreach (var item in licenses)
		{
			// The first matching entry wins; with no match, the window is never shown.
			if (item.languageName==VersionController.Instance.Version)
			{
				scrollRect.content = item.objectWithLicense;
				Show();
				return;
			}
		}
	}

	public virtual void Ok()
	{
		PlayerSettings.SetLicenseAgreementAccepted(true);
		window.SetActive(false);
	}

	public virtual void Show()
	{
		window.SetActive(true);
	}

	public void Exit()
	{
		Statistics.Quit();
	}

	public void EnableOk()
	{
		okButton.interactable = _toggle.isOn;
	}
}
