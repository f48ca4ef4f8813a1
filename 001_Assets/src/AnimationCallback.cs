using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AnimationCallback : MonoBehaviour
{
	public List<UnityEvent> OnAnimationEndList = new List<UnityEvent>();
	/// <summary>
	/// Called from animation events; an index outside the list throws.
	/// </summary>
	public void OnAnimationEndCallback(int callbackIndex)
	{
		OnAnimationEndList[callbackIndex]?.Invoke();
	}
}
