/// <summary>
/// IRA's NPC, with touch handling that adds a test mode and always gives some answer. A touch
/// during the cooldown or during speech is ignored, and a set onClick action runs instead of
/// anything else. While a test is shown, the NPC says the quest reply when no lesson is playing, or
/// else triggers the active test's idle hint, or else says a random IRA_common tag line. Outside
/// tests it terminates waiting quests or replies.
/// </summary>
public class IRANPC : ImmortalNPC {
	
	private const string TIP_ON_NPC = "IRA_common";

	public override void Touch() {
		if (isTouchOnCulldown || IsTalkingNow) {
			return;
		}
		
		if ( onClick != null ) {
			onClick();
			// This return, like the ones after the test reply and the idle hint, skips Relax, so
			// no touch cooldown starts.
			return;
		} else {
			if ( TestView.Instance.TestsIsShowed ) {
				// hint in test
				if ( questSpeeches != null && !string.IsNullOrEmpty( questSpeeches.reply ) && LessonPlayerController.PlayingLesson == null ) {
					Say( questSpeeches.reply );
					return;
				} else if ( TestController.Instance.ActiveTest?.TestData.Idle.Count > 0 ) {
					TestController.Instance.OnIdle( 0.01f );
					return;
				} else {
					Say( TagRepository.Instance.TagById( TIP_ON_NPC ).tags.GetRandomElement() );
				}
			}  else if ( ! Terminate() ) {
				// base reply method
				Reply();
			} 
		}
		
		Relax();
	}

	public override void Reply()
	{
		if ( questSpeeches == null || string.IsNullOrEmpty( questSpeeches.reply )) {
			// Unlike NPC.Reply, a missing reply line gives a random tag line instead of the
			// silent-click animation.
			Say( TagRepository.Instance.TagById( TIP_ON_NPC ).tags.GetRandomElement() );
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
}
