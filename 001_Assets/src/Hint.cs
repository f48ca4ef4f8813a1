/*
 * Registers with HintController under its name and shows its hint while a running high-priority
 * quest lists that name, otherwise disables it. Showing starts Flesh, which pulses the animator's
 * "animate" flag and then calls Show again, so a shown hint keeps toggling until its coroutines
 * are stopped, as DisableHint does. SetId re-registers the hint under a new name and re-checks it.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class Hint : Blink
{
	[SerializeField]
	private string hintName;
	[SerializeField]
	private Animator myAnim;
	[SerializeField]
	private Canvas hintCanvas;

	private float _startTime;

	private static readonly int Animate = Animator.StringToHash("animate");

	#region Properties

	public string HintName => hintName;

	/// <summary>
	/// Sorting order of the hint canvas, or -1 when no canvas is assigned.
	/// </summary>
	public int Layer => hintCanvas != null ? hintCanvas.sortingOrder : -1;

	public bool CanvasShowed => hintCanvas != null && hintCanvas.gameObject.activeInHierarchy;

	#endregion // Properties

	#region MonoBehaviour
	void OnEnable()
	{
		if (HintController.Instance == null) // Не удалять, котроллер может исчезать при смене сцены
		{
			return;
		}

		HintController.Instance.AddHint(this);
		CheckAndShowHint();
	}

	void Start()
	{
		HintController.Instance.AddHint(this);
		CheckAndShowHint();
	}

	void OnDestroy()
	{
		if (HintController.Instance == null)
		{
			return;
		}
		HintController.Instance.RemoveHint(HintName);
	}
	#endregion // MonoBehaviour

	public void CheckAndShowHint()
	{
		if(!gameObject.activeInHierarchy)
		{
			// While the object is inactive, the check is not evaluated; it reschedules itself by
			// name one second later.
			Invoke("CheckAndShowHint", 1);
			return;
		}
		if(QuestController.Instance.RunningQuests.Any(quest => quest.Quest.HintsName != null && quest.Quest.HintsName.Contains(hintName) && quest.HighPriority))
		{
			Show();
			return;
		}
		DisableHint();
	}


	public void SetId(string id)
	{
		// The old name is removed first, and that drops every hint registered under it, not just
		// this one.
		HintController.Instance.RemoveHint(hintName);
		hintName = id;
		HintController.Instance.AddHint(this);
		CheckAndShowHint();
	}

	public void DisableHint()
	{
		if (myAnim == null) return;
		if (myAnim.gameObject.activeInHierarchy)
		{
			myAnim.SetBool(Animate, false);
		}
		StopAllCoroutines();
		SetActive(false);
		myAnim.enabled = false;
	}

	public override void Show()
	{
		if (myAnim == null)
		{
			return;
		}

		StopAllCoroutines();

		myAnim.enabled = true;
		// This flips the hint object rather than setting it, so each pass of the Flesh loop
		// alternates it between shown and hidden.
		hint.SetActive(!hint.activeInHierarchy);

		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(nameof(Flesh));
		}
	}

	public void ForcedShow()
	{
		if (myAnim == null)
		{
			return;
		}

		StopAllCoroutines();

		myAnim.enabled = true;
		hint.SetActive(true);
		AudioManager.instance.Play("VR click");

		StartCoroutine(nameof(Flesh));
	}

	[SerializeField]
	private float HINT_SLEEP_TIME = 8f;
	/// <summary>
	/// A cycle lasts fleshTime plus HINT_SLEEP_TIME real seconds. With the default 8, the flag is
	/// set after fleshTime, cleared 4 s later, and Show follows 4 s after that.
	/// </summary>
	protected override IEnumerator Flesh()
	{
		yield return new WaitForSecondsRealtime(fleshTime);
		if (myAnim.gameObject.activeInHierarchy)
		{
			myAnim.SetBool(Animate, true);
		}

		yield return new WaitForSecondsRealtime(HINT_SLEEP_TIME / 2);
		if (myAnim.gameObject.activeInHierarchy)
		{
			myAnim.SetBool(Animate, false);
		}

		yield return new WaitForSecondsRealtime(HINT_SLEEP_TIME / 2);
		Show();
	}

}
