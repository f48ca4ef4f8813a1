/*
 * Target hint that calls Show as soon as Start runs.
 */
using UnityEngine;

public class PersistentHint : TargetHint
{
	protected virtual void Start()
	{
		Show();
	}
	
	void Update()
	{
	}
}
