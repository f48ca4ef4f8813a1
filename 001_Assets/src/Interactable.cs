/*
 * Base class for scene objects that quests can wait on. On Awake it registers with
 * QuestController, and on Start it asks to become a terminator if it has an Id. Quests added
 * through WaitForComplete are kept in terminatorsQuests. A touch or click sends each of them a
 * Touch message, while Find sends a Find message that carries the object's quest data. Relax
 * throttles touches by blocking further ones for TOUCH_COOLDOWN milliseconds.
 */
using Assets.Scripts.Quests;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx.Async;

public class Interactable : MonoBehaviour, IStaged, IQuestObject, IConfigurable, IPointerClickHandler
{

	protected Collider2D collider2D;
	protected Collider collider;
	protected IQuestMessageDataHolder dataHolder;
	protected List<Quest> terminatorsQuests;
	
	protected bool isOn = false;
	/// <summary>
	/// Relax sets this for TOUCH_COOLDOWN milliseconds, and every Touch override returns early
	/// while it is true.
	/// </summary>
	protected bool isTouchOnCulldown = false;
	
	protected const int TOUCH_COOLDOWN = 1000;
	
	public virtual string Id { get; protected set; }
	public virtual GameObject Model => null;

	public virtual bool IsOn
	{
		get
		{
			return this.isOn;
		}
		set
		{
			this.isOn = value;
		}
	}

	protected virtual void Awake()
	{
		collider2D = GetComponent<BoxCollider2D>();
		collider = GetComponent<Collider>();
		dataHolder = GetComponent<IQuestMessageDataHolder>();
	
		QuestController.Instance.AddInteractable(this);
	}

	protected virtual void Start()
	{
		SetTerminator();
	}

	protected void SetTerminator()
	{
		// Only objects with an Id are registered, and Item calls this again from SetId once an Id
		// arrives.
		if (!string.IsNullOrEmpty(Id))
		{
			QuestController.Instance.SetMyTerminator(this);
		}
	}

	public virtual void OnPointerClick(PointerEventData eventData)
	{
		Touch();
	}

	public virtual void Touch()
	{
		if ( isTouchOnCulldown ) {
			return;
		}

		Terminate();
		Relax();
	}

	public virtual bool Find()
	{
		if ( terminatorsQuests != null && dataHolder != null ) {
			var triggered = false;
			// Other NPCs are silenced unless a fact panel is showing.
			if ( !FactGUI.Instance.FactShowed ) {
				QuestController.ShutUpEveryoneNPC();
			}
			
			// Looping over a copy keeps the enumeration valid if terminatorsQuests changes, for
			// example through StopWaiting, during the calls.
			var list = new List<Quest>( terminatorsQuests );
			foreach ( var quest in list ) {
				// Because of ||, once one quest reports termination the remaining quests are not
				// attempted at all.
				triggered = triggered || quest.AttemptToTerminate( new Quest.Message {
					Sender = this,
					Event = Quest.Event.Find,
					Data = dataHolder.QuestMessageData
				} );
			}

			return triggered;
		}
		
		return false;
	}

	protected virtual bool Terminate()
	{
		// Unlike Find, this sends the message to every waiting quest and returns true whenever any
		// quest is waiting, whatever AttemptToTerminate returns.
		if ( terminatorsQuests != null && terminatorsQuests.Count > 0 ) {
			QuestController.ShutUpEveryoneNPC();
			var list = new List<Quest>( terminatorsQuests );
			list.ForEach( quest => {
				quest.AttemptToTerminate( new Quest.Message {
					Sender = this,
					Event = Quest.Event.Touch
				} );
			} );
			
			return true;
		}

		return false;
	}

	/// <summary>
	/// This is async void, so the cooldown runs on its own and callers continue at once.
	/// </summary>
	protected async void Relax() {
		isTouchOnCulldown = true;
		await UniTask.Delay( TOUCH_COOLDOWN );
		isTouchOnCulldown = false;
	}

	public virtual void WaitForComplete(Quest quest)
	{

		// The list is created on first use, and quests are deduplicated by Id.
		if ( terminatorsQuests == null )
		{
			terminatorsQuests = new List<Quest>() { quest };
		}
		else if ( terminatorsQuests.FindIndex( qst => qst.Id == quest.Id ) < 0 )
		{
			terminatorsQuests.Add( quest );
		}
	}

	public virtual void StopWaiting(Quest quest)
	{
		if ( terminatorsQuests == null ) {
			return;
		}

		int index = terminatorsQuests.FindIndex( qst => qst.Id == quest.Id );
		if ( index > -1 )
		{
			terminatorsQuests.RemoveAt( index );
		}
	}

	public void ClearIncomingQuests()
	{
		terminatorsQuests?.Clear();
	}


	public virtual void Take()
	{
		// Ids containing "Artefact_4_" stay visible when taken, while all others are hidden before
		// being acquired.
		if(!Id.Contains("Artefact_4_"))
			Show(false);
		QuestController.Instance.Acquire(this, 1);
	}

	/// <summary>
	/// Toggles the model and both colliders together, skipping any that are null.
	/// </summary>
	public virtual void Show(bool state)
	{
		if (Model != null)
		{
			Model.SetActive(state);
		}

		if (collider2D != null)
		{
			collider2D.enabled = state;
		}

		if(collider != null)
        {

			collider.enabled = state;
		}
	}

	public void Configure(string config)
	{
		Id = config;
	}

	public void Reset()
	{

	}

}
