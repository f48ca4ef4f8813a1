/*
 * Project image whose Button is interactable only while a picture is shown; ProjectImage enables
 * its text filler when no picture is loaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProjectButton : ProjectImage
{
	protected Button _button;
	[SerializeField] private GameObject textFiller;

	public static ProjectButton Instance { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		_button = GetComponent<Button>();
        // Each Awake overwrites Instance, so the last ProjectButton awakened is the one other code
        // reaches.
        Instance = this;
	}

	public override void On(Sprite sprite, string id)
	{
		base.On(sprite, id);
		_button.interactable = true;
	}

	public override void Off()
	{
		base.Off();
		_button.interactable = false;
	}

	public void EnableText()
	{
		textFiller.SetActive(true);
	}

	private void Update()
	{
	}
}
