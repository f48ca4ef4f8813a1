/*
 * A Unity component implementing the talking and animation interfaces; every method body is empty,
 * so each call does nothing.
 */
using UnityEngine;

public class CardsNorlalinAnimations : MonoBehaviour, ITalking, IAnimated
{
	public void Pause()
	{
		
	}

	public void Play(string animName)
	{
		
	}

	public void Say()
	{
		
	}

	public void Stop()
	{
		
	}

	public void UnPause()
	{
		
	}
}
