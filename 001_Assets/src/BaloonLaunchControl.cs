/*
 * Handles the launch button, which can be pressed only once the saved project is at its last step.
 * Releasing it with the hangar open and the craft not yet started plays a sound and starts the
 * craft. After delayInterval it leaves for the target scene. The button sprite follows hangar
 * changes, and AngarControl reads this button's animation progress to block door toggles
 * mid-press.
 */
using Assets.Scripts.Baloon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BaloonLaunchControl : MonoBehaviour
{
	public static readonly int StartCraft = Animator.StringToHash("StartCraft");

	[SerializeField] private Animator imageAnimator;
	[SerializeField] private string targetSceneName = "Main";
	[SerializeField] private float delayInterval = 1.2f;
	[SerializeField] private Image buttonRedImage;
	[SerializeField] private Sprite activatedImage;
	[SerializeField] private Sprite deActivatedImage;

	private Animator animator;

	private const string IRA = "IRA";
	private const string DOOR_CLOSED = "maincontrol_speech_353";
	private const string DEVICE_NOT_COMPLITE = "maincontrol_speech_354";
	private const string LOADING_TEXT = "interface_label_168";


	/// <summary>
	/// Normalized time of layer 0 strictly between 0 and 1 means the current state is part-way
	/// through its first pass.
	/// </summary>
	public bool IsAnimationPlayed => AnimationPlayngTime > 0 && AnimationPlayngTime < 1;

	private float AnimationPlayngTime => animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

	public static BaloonLaunchControl Instance { get; private set; }

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			Destroy(this);
		}
	}

	void Start()
	{
		animator = GetComponent<Animator>();
		AngarControl.Instance.OnAngarChange += ChangeButtonState;
	}

	private void OnDestroy()
	{
		AngarControl.Instance.OnAngarChange -= ChangeButtonState;
	}

	void ChangeButtonState(bool state)
	{
		if (state)
		{
			// The red button looks active only with the doors open and the project at its last
			// step.
			if (SaveController.Instance.GetGameDataFromSave.project.IsLastStep)
				buttonRedImage.sprite = activatedImage;
			else
				buttonRedImage.sprite = deActivatedImage;
		}
		else
		{
			buttonRedImage.sprite = deActivatedImage;
		}
	}

	public void PointerDown(BaseEventData input)
	{
		if (!SaveController.Instance.GetGameDataFromSave.project.IsLastStep)
			return;
		SetPressed(true);
	}

	public void PointerUp(BaseEventData input)
	{
		// Before the last step a release only has the IRA character say a line; the button was
		// never pressed, since PointerDown checks the same condition.
		if (!SaveController.Instance.GetGameDataFromSave.project.IsLastStep)
		{
			QuestController.GetNPC(IRA).Say(DEVICE_NOT_COMPLITE);
			return;
		}
		SetPressed(false);
		SubtitlesBox.ChangeStateSubs(false);
		if (!AngarControl.Instance.openDoor)
		{
			AudioManager.instance.Play("Negative sound");
			QuestController.GetNPC(IRA).Say(DOOR_CLOSED);
			return;
		}
		// Checking the craft's StartCraft flag stops a repeated release from launching again while
		// the flag is still set.
		if (!AircraftSwitcher.aircraftSwitcher.IsPlaying)
		{
			AudioManager.instance.Play("Red button");
			AircraftSwitcher.aircraftSwitcher.StartCraft();
			Invoke(nameof(AnimatedGoToMap), delayInterval);
		}

	}

	private void SetPressed(bool state)
	{
		animator.SetBool("Pressed", state);
		imageAnimator.SetBool("Pressed", state);
	}

	private bool CheckPlaying(string name)
	{
		var animatorStateInfo = AircraftSwitcher.aircraftSwitcher.CurrentCraft.craftAnimators[0].GetCurrentAnimatorStateInfo(0);
		return animatorStateInfo.IsName(name) && animatorStateInfo.normalizedTime != 0 && animatorStateInfo.normalizedTime < 1;
	}

	protected virtual void AnimatedGoToMap()
	{
		QuestGUI.Instance.Show(false);
		PlayerSettings.SetCurrentScene(targetSceneName);
		// Clearing StartCraft lets IsPlaying read false again.
		AircraftSwitcher.aircraftSwitcher.CurrentCraft.craftAnimators[0].SetBool(StartCraft, false);
		SceneLoadController.Instance.LoadScene(targetSceneName, GetText, null);
	}

	/// <summary>
	/// Supplies the localized loading text to the scene loader and always returns true.
	/// </summary>
	bool GetText(out string msg)
	{
		msg = LanguageControl.languagecontrol.GetbyIndex(LOADING_TEXT);
		return true;
	}

}
