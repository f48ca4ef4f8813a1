/// <summary>
/// An NPC that stays registered when disabled, ignores Show, and stops its animations after Start.
/// </summary>
public class ImmortalNPC : NPC {
	
	protected override void OnDisable()
	{
	}

	protected override void Start()
	{
		base.Start();
		animations.Stop();
	}

	public override void Show( bool state )
	{

	}
}
