/// <summary>
/// Moves the object to its target when clicked and back to its start once the public returning flag
/// is set, each leg ending when the inherited count passes 1.
/// </summary>
public class GarbageItem : AnimationMoveComet {
	public bool returning;
	private bool clicked;
	private bool readyForReturn;

	protected override void FixedUpdate()
	{
		if (clicked && !readyForReturn)
		{
			MoveObject(startPosition, target);
			if (count > 1)
			{
				clicked = false;
				StartCoroutine(ObjectActiveSelf(true, 1f, ()=> {
					readyForReturn = true;
					count = 0;
				}));
			}
		}
		else if (returning && readyForReturn)
		{
			MoveObject(target, startPosition);
			if (count > 1)
			{
				readyForReturn = false;
				count = 0;
			}
		}
	}

	public void OnMouseDown()
	{
		// A click counts only while count is near zero, so clicks during a move are ignored.
		if (count < 0.01f)
		{
			clicked = true;
		}
	}

	protected override void OnDisable()
	{
	}
}
