/*
 * A quest-giving NPC built on Talking. It registers with QuestController on Awake and re-registers
 * in OnEnable if a disable removed it. While enabled, it listens to state and stage changes and
 * refreshes its quest through GetCurrentQuestAsync. Its lines come from a QuestSpeeches set: quest
 * lines through SayQuest, reactions by index, replies on touch, and idle chatter from a
 * self-restarting Idle coroutine that StopCoroutine("Idle") pauses while other speech plays.
 * Animation calls go to the NPCAnimations component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Quests;
using UnityEngine;
using Random = UnityEngine.Random;

public class NPC : Talking {

	[SerializeField] protected float idleTalkDelay = 90;
	[SerializeField] protected string id;
	[SerializeField] protected GameObject model;

	public const string NORLALIN_NPC = "norlalin";
	public const string IRA_TEST_NPC = "IRA_TEST_SPEAKER";
	public const string IRA_THEME_NPC = "IRA_THEME_SPEAKER";
	public const string NAURASHA_SCHOOL = "naurasha_school";
	public const string ID_NORLALIN_NPC = "Norlalin";
	public const string ID_IRA_NPC = "IRA";

	/// <summary>
	/// Holds the original idleTalkDelay while SetIdleDelay overrides it, and a value below
	/// EXTRA_TIME means nothing is stored.
	/// </summary>
	private float defaultIdleTalkDelay;
	/// <summary>
	/// Set by OnDisable so that OnEnable re-adds the NPC, since Awake only adds it the first time.
	/// </summary>
	private bool removedFromQuestController;
	protected QuestSpeeches questSpeeches;
	protected NPCAnimations animations;
	protected System.Action onClick;

	public Quest Quest { get; private set; }

	public override string Id {
		get => id;
		protected set => id = value;
	}

	public override bool IsOn {
		get => isOn;
		set {
			// Only a change from false to true plays Appear.
			if ( !isOn && value ) {
				Appear( null );
			}
			isOn = value;
		}
	}

	/// <summary>
	/// While a fact panel is shown, quest lines and reactions are skipped, but their callbacks
	/// still run.
	/// </summary>
	protected bool skipReactCondition => FactGUI.Instance.FactShowed;

	public override GameObject Model => model;

	public bool IsTalkingQueueEmpty => talkingQueue.Count == 0;

	/// <summary>
	/// Maps the speech's character to an NPC name: Norlalin becomes norlalin, IRA becomes
	/// IRA_TEST_SPEAKER, and anything else becomes an empty string.
	/// </summary>
	public static string GetNPCNameBySpeechCharacter( string speech ) {
		switch ( LanguageControl.languagecontrol.GetCharacter( speech ) ) {
			case ID_NORLALIN_NPC :
				return NORLALIN_NPC;
			case ID_IRA_NPC :
				return IRA_TEST_NPC;
			default :
				return string.Empty; 
		}
	}
	
	protected virtual void OnEnable() {
		if ( removedFromQuestController ) {
			QuestController.Instance.AddNpc(this);
			removedFromQuestController = false;
		}
		LinkingToQuestController();
	}

	protected virtual void OnDisable()
	{
		QuestController.Instance.OnStateChanged -= GetCurrentQuestAsync;
		QuestController.Instance.OnStageChanged -= GetCurrentQuestAsync;
		QuestController.Instance.RemoveNpc(id);
		removedFromQuestController = true;
	}

	protected override void Awake()
	{
		base.Awake();
		animations = GetComponent<NPCAnimations>();
		
		QuestController.Instance.AddNpc(this);
	}

	protected override void Start()
	{
		base.Start();
		StartCoroutine("Idle");
	}

	private void LinkingToQuestController()
	{
		QuestController.Instance.OnStateChanged += GetCurrentQuestAsync;
		QuestController.Instance.OnStageChanged += GetCurrentQuestAsync;
	}

 	public void GetCurrentQuestAsync()
	{	
        QuestController.Instance.SetStagedObjectVisibilityAsync(this, showed =>
		{
			// Only a visible NPC clears its speeches and asks for the next quest, while a hidden
			// one keeps its current speeches.
			if (!showed) return;

			questSpeeches = null;

		 	QuestController.Instance.EntryPointToNextQuest(this);
		});	
	}

	public void SetNpcQuest(Quest quest)
	{
		// A new quest is ignored while the current one is running with HighPriority, and otherwise
		// it replaces the current one.
		if ( Quest != null ) {
			var idx = QuestController.Instance.GetQuestIndexInRunning( Quest.Id );
			if ( idx > -1 ) {
				if ( QuestController.Instance.RunningQuests[idx].HighPriority ) {
					return;
				}
			}
		}

		Quest = quest;
	}

	public void StartQuest()
	{
		StartQuest( DelayedIdle );
	}

	public void StartQuest( System.Action callback ) {
		Quest.Start();
		SayQuest( callback );
	}

	public void StartQuestSilent() {
		Quest.Start();
	}

	/// <summary>
	/// Completes the quest with result after time seconds and must be run with StartCoroutine.
	/// </summary>
	public IEnumerator DelayedComplete(object result, float time, Quest quest)
	{
		yield return new CustomWaitForSeconds(time, () =>
		{
			quest.Complete(result);
		});
	}

	public void SetIdleDelay(float delay)
	{
		// A delay below EXTRA_TIME restores the saved default, if there is one, and a larger delay
		// saves the current value once before applying the new one. With 30 and 40 at or above
		// EXTRA_TIME and 0 below it, starting from 90: 30 stores 90 and sets 30, 40 keeps 90
		// stored and sets 40, and 0 restores 90 and clears the store.
		if (delay < EXTRA_TIME)
		{
			if (defaultIdleTalkDelay < EXTRA_TIME)
			{
				return;
			}
			else
			{
				idleTalkDelay = defaultIdleTalkDelay;
				defaultIdleTalkDelay = 0f;
			}

		}

		else
		{
			if (defaultIdleTalkDelay < EXTRA_TIME)
			{
				defaultIdleTalkDelay = idleTalkDelay;
			}
			idleTalkDelay = delay;
		}
	}

	/// <summary>
	/// Needs questSpeeches with idle lines, which callers check first, and restarts Idle after
	/// speaking.
	/// </summary>
	public void SayIdle() {
		Say( questSpeeches.idle.GetRandomElement(), fullListening => DelayedIdle() );
	}
	
	public void SayIdle(System.Action callback)
	{
		StopCoroutine("Idle");
		// The callback runs before Idle restarts.
		Say( questSpeeches.idle.GetRandomElement(), fullListening => { 
			callback.Invoke();
			DelayedIdle(); 
		} );
	}

	public void DelayedIdle()
	{
		StartCoroutine("Idle");
	}

	/// <summary>
	/// After idleTalkDelay real-time seconds, a silent NPC either says an idle line or plays an
	/// idle animation. It speaks whenever it has no idle animations, and otherwise with a 25%
	/// chance. Speaking leaves the restart to SayIdle's DelayedIdle, and every other path,
	/// including talking, restarts the coroutine here.
	/// </summary>
	protected virtual IEnumerator Idle()
	{
		yield return new CustomWaitForSecondsRealtime(idleTalkDelay, () =>
		{
			if (!IsTalkingNow)
			{
				if ( questSpeeches?.idle != null && questSpeeches.idle.Count > 0 && ( !animations.HasIdle || Random.Range( 0f, 1f ) < 0.25f ) ) {
					SayIdle();
					return;
				}
				else
				{
					animations.Idle();
				}
			}

			StartCoroutine("Idle");
		});
	}

	public bool React( int index, System.Action callback = null ) {
		// Missing speeches or an index past the reactions list invoke the callback at once and
		// return false, so callers continue either way.
		if ( skipReactCondition || questSpeeches == null || questSpeeches.reactions.Count <= index ) {
			callback?.Invoke();
			return false;
		}

		Say( questSpeeches.reactions[index], fullListening => { callback?.Invoke(); } );
		return true;
	}

	public virtual void Reply()
	{
		// With no reply line only the silent-click animation plays, and when idle lines exist an
		// idle line is said instead of the reply.
		if ( questSpeeches == null || string.IsNullOrEmpty( questSpeeches.reply )) {
			animations.OnClickSilentNpc();
		} else {
			StopCoroutine( "Idle" );
			if ( questSpeeches.idle.Count > 0 ) {
				SayIdle();
			} else {
				Say( questSpeeches.reply, fullListening => {
					DelayedIdle();
				});
			}
		} 
	}

	public virtual void ShutUp() {
		StopCurrentSaying();
		Rest();
	}

	/// <summary>
	/// Stops only when the front entry of the queue has this speech id.
	/// </summary>
	public virtual void StopTalkingSpeech( string speechId ) {
		if ( IsTalkingNow && talkingQueue.TryPeek( out var data )) {
			if ( data.Item1 == speechId ) {
				StopCurrentSaying();
				Rest();
			}
		}
	}

	public void SayQuest( System.Action callback ) {
		StopCoroutine( "Idle" );
		if ( questSpeeches == null || string.IsNullOrEmpty( questSpeeches.quest ) || skipReactCondition ) {
			callback?.Invoke();
			return;
		}
		
		// Silences any NPC that is already talking, so the quest line does not overlap it.
		var (talk, npc) = QuestController.GetTalkingNPC();
		if ( talk ) {
			npc.ShutUp();
		}
		
		Say( questSpeeches.quest, fullListening => { callback?.Invoke(); } );
	}

	public QuestSpeeches CurrentNPCSpeeches => questSpeeches;

	public void SetSpeeches( QuestSpeeches questSpeeches ) {
		this.questSpeeches = new QuestSpeeches( questSpeeches );
	}

	public virtual void Appear( System.Action callback = null ) {
		animations.Appear( callback );
	}

	public virtual void Hide()
	{
		animations.Hide();
	}

	public virtual void Ok()
	{
		if ( Quest == null || IsTalkingNow ) {
			return;
		}

		animations.Ok();
	}

	public void Rest() {
		animatedObject.Stop();
	}

	public void FadingAnimationSwitcher( bool state ) {
		animations.IsFrozen = state;
	}

	public override void Touch()
	{
		if ( IsTalkingNow || isTouchOnCulldown) {
			return;
		}
		// Reply is used only when no quest is waiting on this NPC, and the touch cooldown starts
		// either way.
		if ( ! Terminate() ) {
			Reply();
		}

		Relax();
	}

	public void SetOnClickNPC( System.Action onClick ) {
		this.onClick = onClick;
	}

	public void Freeze( string anim, float time, System.Action callback )
	{
		// Does nothing without animations, and otherwise unfreezes and invokes the callback after
		// time real-time seconds.
		if(animations == null)
        {
			return;
        }
		animations.Freeze( anim );
		StartCoroutine( UnFreeze( time, callback ) );
        
	}

	public void Freeze(string anim, bool outside = false) {
		// With outside set, the NPC is shifted back by AppearVector and starts its entry movement
		// before freezing.
		if(outside) {
			animations.Position();
			animations.StartMove();
		}
		animations.Freeze( anim );
	}

	public virtual void UnFreeze() {
		animations.UnFreeze();
	}

	private IEnumerator UnFreeze( float time, System.Action callback ) {
		yield return new CustomWaitForSecondsRealtime( time, () => {
			animations.UnFreeze();
			callback?.Invoke();
		});
	}
}
