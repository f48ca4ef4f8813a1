/*
 * Sets the main camera's orthographic size once at start so that the whole rink sprite is visible.
 */
using UnityEngine;

public class CameraSizeFitter : MonoBehaviour
{
	public SpriteRenderer rink;

	private void Start()
	{
		float screenAspect = (float)Screen.width / Screen.height;
		float rinkAspect = rink.bounds.size.x / rink.bounds.size.y;
		if (screenAspect >= rinkAspect)
		{
			Camera.main.orthographicSize = rink.bounds.size.y / 2f;
		}
		else
		{
			// Example: a rink of aspect 2 on a 16:9 screen (1.78) gives scale ≈1.125, so half the
			// rink height is stretched until its width fits.
			float scale = rinkAspect / screenAspect;
			Camera.main.orthographicSize = rink.bounds.size.y / 2f * scale;
		}
	}
}
