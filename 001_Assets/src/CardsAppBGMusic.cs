/*
 * The empty Start leaves both timer fields at zero, so Update starts a clip on its first frame.
 */
using UnityEngine;

public class CardsAppBGMusic : BGMusic
{
	protected override void Start()
	{
	}
}
