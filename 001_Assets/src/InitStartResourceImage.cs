/*
 * Resource image that loads its picture by calling Init when Start runs.
 */
using UnityEngine;

public class InitStartResourceImage : ResourceImage
{
	protected virtual void Start()
	{
        Init();
    }
}
