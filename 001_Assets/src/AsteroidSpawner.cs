/*
 * Every delay seconds, spawns a random asteroid prefab as a child 50 units above this area's top,
 * at an x inside the middle 90% of its width; a width of 800 gives x between -360 and 360.
 */
using System;
using UnityEngine;

public class AsteroidSpawner : MonoBehaviour
{
	[SerializeField] private GameObject[] asteroidsPrefabs;
	[Range(-10, 10)]
	[SerializeField] private float minCoord;
	[Range(10, 100)]
	[SerializeField] private float maxCoord;
	[SerializeField] private float delay;

	private float timer = 0f;

	private void Start()
	{
	}

	private void Update()
	{
		timer += Time.deltaTime;
		if(timer >= delay)
		{
			timer = 0;
			var asteorid = Instantiate(asteroidsPrefabs[UnityEngine.Random.Range(0, asteroidsPrefabs.Length)], transform, false);
			var right = GetComponent<RectTransform>().sizeDelta.x/2;
			var top = GetComponent<RectTransform>().sizeDelta.y / 2;
			asteorid.transform.localPosition = new Vector3(UnityEngine.Random.Range(-right + right/10, right - right / 10), top + 50, 0);
		}
	}
}
