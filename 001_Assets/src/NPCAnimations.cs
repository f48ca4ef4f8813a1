/*
 * Drives an NPC's Animator and its entry and exit movement. Every named clip goes through Play,
 * which ignores empty names and does nothing while IsFrozen is set. Hi and By also set the
 * animator's on flag. Appear and StartMove depend on a GravityFloat body: an NPC that starts below
 * falls into place through Fall, and any other NPC calls the body's LeavesOnSide. AllBy silences
 * every NPC and plays By on each NPCAnimations found in the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NPCAnimations : MonoBehaviour, ITalking, IAnimated {
	[SerializeField] protected List<string> SayAnim;
	[SerializeField] protected string StopSayingAnim;
	[SerializeField] protected string HiAnim;
	[SerializeField] protected string ByAnim;
	[SerializeField] protected string OkAnim;
	[SerializeField] protected string FailAnim;
	[SerializeField] protected string AppearAnim;
	[SerializeField] protected string AnimWithoutStopSaying;
	[SerializeField] protected string[] IdleAnims;
	[SerializeField] protected List<string> OnClickAnims;
	[SerializeField] protected Animator _animator;
	[SerializeField] protected bool IsOnOnStart = true;
	[SerializeField] protected bool AppearState;
	[SerializeField] protected float AppearTime;
	[SerializeField] protected Vector2 AppearVector;
	[SerializeField] protected bool StartOutside;
	
	private static readonly int On = Animator.StringToHash( "on" );
	
	private float _startTime;
	private Vector3 _startVector;
	private Vector3 _endVector;
	
	
	private GravityFloat npcBodyManager;
	
	public bool HasIdle => ! ( IdleAnims == null || IdleAnims.Length == 0 );
	
	const float FALL_FACTOR = 4.0f;
	
	const string FREEZE = "freeze";

	public static void AllBy() {
		QuestController.ShutUpEveryoneNPC();
		foreach ( NPCAnimations npcAnimations in All ) {
			npcAnimations.By();
		}
	}

	private static IEnumerable<NPCAnimations> All => FindObjectsOfType<NPCAnimations>().ToList();

	private void Awake() {
		// _endVector is the placed position. With StartOutside the object is first shifted back by
		// AppearVector, so a placement at (5, 0) with AppearVector (0, 3) gives a _startVector of
		// (5, -3).
		_endVector = gameObject.transform.position;
		if ( StartOutside ) {
			Position();
		}

		_startVector = gameObject.transform.position;
	}

	private void Start() {
		npcBodyManager = GetComponent<GravityFloat>();
		if ( IsOnOnStart ) {
			Hi();
		}
		
		// In arcade levels, a running quest of type Default puts the NPC into its stop-saying pose
		// at once.
		if ( LevelController.isArcade ) {
			if ( QuestController.Instance.RunningQuests.Any( quest => quest.Quest.Data.type == "Default" ) ) {
				Stop();
			} 
		}
	}

	public void Position() {
		gameObject.transform.position = new Vector3( gameObject.transform.position.x - AppearVector.x,
			gameObject.transform.position.y - AppearVector.y, gameObject.transform.position.z );
	}

	public bool IsFrozen { get; set; }

	public void Pause() {
		_animator.speed = 0;
	}

	public void UnPause() {
		_animator.speed = 1;
	}

	public void Play( string animName ) {
		if ( string.IsNullOrEmpty( animName ) || IsFrozen ) {
			return;
		}

		_animator.Play( animName );
	}

	public void Stop() {
		// Skips StopSayingAnim while the base layer is in the AnimWithoutStopSaying state.
		if ( !_animator.GetCurrentAnimatorStateInfo( 0 ).IsName( AnimWithoutStopSaying ) ) {
			Play( StopSayingAnim );
		}
	}

	public void Say() {
		Play( SayAnim.GetRandomElement() );
	}

	public void Hi() {
		if ( string.IsNullOrEmpty( HiAnim ) ) {
			return;
		}

		_animator.SetBool( On, true );
		Play( HiAnim );
	}

	public void By() {
		if ( string.IsNullOrEmpty( ByAnim ) ) {
			return;
		}

		_animator.SetBool( On, false );
		Play( ByAnim );
	}

	public void Ok() {
		if ( string.IsNullOrEmpty( OkAnim ) ) {
			return;
		}

		Play( OkAnim );
	}

	public void Fail() {
		if ( string.IsNullOrEmpty( FailAnim ) ) {
			return;
		}

		Play( FailAnim );
	}

	public void Appear( Action callback ) {
		if ( !string.IsNullOrEmpty( AppearAnim ) ) {
			Play( AppearAnim );
		}

		StartMove( callback );
	}

	public void Hide() {
		if ( npcBodyManager == null ) {
			return;
		}

		// Only NPCs that start on the left or right leave, while those that start down stay.
		if ( npcBodyManager.StartPositionNPC == GravityFloat.StartPosition.Left ||
			npcBodyManager.StartPositionNPC == GravityFloat.StartPosition.Right ) {
			npcBodyManager.LeavesToSide();
		}
	}

	public void StartMove( Action callback = null ) {
		if ( npcBodyManager != null ) {
			if ( npcBodyManager.StartPositionNPC == GravityFloat.StartPosition.Down ) {
				StartCoroutine( Fall( callback ) );
			}
			else {
				npcBodyManager.LeavesOnSide();
			}
		}
	}

	private IEnumerator Fall( Action callback ) {
		npcBodyManager.IsHolden = false;
		// Targets half the start-to-end offset with four times the usual maxGFloat until the body
		// leaves bounds, then targets the end y. A start y of -3 and an end y of 0 gives a Y0 of
		// -1.5.
		npcBodyManager.Y0 = ( _startVector.y - _endVector.y ) / 2;
		npcBodyManager.maxGFloat *= FALL_FACTOR;
		yield return new CustomWaitForBoolean( () => { return !npcBodyManager.InBounds; } );
		npcBodyManager.maxGFloat /= FALL_FACTOR;
		npcBodyManager.Y0 = _endVector.y;

		yield return new CustomWaitForBoolean( () => { return !npcBodyManager.InBounds; } );
		callback?.Invoke();
	}

	public void Idle( Action callback = null ) {
		if ( !HasIdle ) {
			return;
		}

		Play( IdleAnims.GetRandomElement() );
	}

	public void OnClickSilentNpc() {
		// Click animations play only if some exist and the animator is in the
		// AnimWithoutStopSaying state.
		if ( OnClickAnims.Count < 1 ||
			!_animator.GetCurrentAnimatorStateInfo( 0 ).IsName( AnimWithoutStopSaying ) ) {
			return;
		}

		Play( OnClickAnims.GetRandomElement() );
	}

	public void Freeze( string anim ) {
		_animator?.SetBool( FREEZE, true );
		Play( anim );
		// Set after Play, so the freeze clip itself is not blocked.
		IsFrozen = true;
	}

	public void UnFreeze() {
		_animator?.SetBool( FREEZE, false );
		IsFrozen = false;
	}
}
