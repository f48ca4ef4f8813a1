/*
 * Moves a UI asteroid under a physics body: it starts with a random push and spin and tints from
 * white to red as its temperature rises. It destroys itself after leaving the parent's area or
 * when it explodes. Damage marks the hit point, explodes the asteroid when the next heat step
 * would reach the maximum, and restarts a cool-down coroutine. Collisions with objects tagged
 * "Player" or "Finish" also explode it, and the first also damages the player station.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AsteroidMove : MonoBehaviour
{
	[Range(0, 1)]
	[SerializeField] private float health = 1;
	[SerializeField] private float maxTemperature = 100;
	[SerializeField] private float heatSpeed = 5;
	[SerializeField] private float coolDownSpeed = 3;

	[SerializeField] private Vector2 thrust = Vector2.zero;

	[SerializeField] private float maxThrust;
	[SerializeField] private float maxTorque;
	[SerializeField] private float temperature;

	[Space]
	[SerializeField] private GameObject destructionEffect;
	[SerializeField] private Color destructionColor;
	[SerializeField] private GameObject hitParticle;
	[SerializeField] private GameObject destruction;
	[SerializeField] private GameObject hitPrefab;
	[SerializeField] private GameObject hitObject;

	private Image myImage;
	private Rigidbody2D myRigidbody;

	private float top;
	private float right;
	private bool isRecycling;

	private ParticleSystem particle;

	private void Awake()
	{
		myRigidbody = GetComponent<Rigidbody2D>();
		myImage = GetComponent<Image>();
	}

	private void Start()
	{
		// The vertical range lies between -maxThrust and -0.7 * maxThrust, so with maxThrust 100
		// the push is 70 to 100 units downward and up to 100 sideways.
		thrust = new Vector2(UnityEngine.Random.Range(-maxThrust, maxThrust), UnityEngine.Random.Range(-maxThrust, -maxThrust * 0.7f));
		var torque = UnityEngine.Random.Range(-maxTorque, maxTorque);
		myRigidbody.AddForce(thrust);
		myRigidbody.AddTorque(torque);
		right = transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2;
		top = transform.parent.GetComponent<RectTransform>().sizeDelta.y / 2;
	}

	private void Update()
	{
		// The asteroid is removed once it is more than 50 units past either side, or once its y
		// minus 50 falls below the bottom half-height; spawning 50 above the top does not trigger
		// this.
		if (transform.localPosition.x > right + 50 || transform.localPosition.x < -right - 50)
		{
			Destroy(gameObject);
		}
		else if (transform.localPosition.y - 50 < -top)
		{
			Destroy(gameObject);
		}
		// Example: at temperature 50 of 100 the tint is halfway between white and red.
		myImage.color = Color.Lerp(Color.white, Color.red, temperature / maxTemperature);
	}

	public void Damage(float damage, RaycastHit2D hit)
	{
		// The check uses the next heat step, so with heatSpeed 5 and a maximum of 100, a
		// temperature of 95 already explodes.
		if (temperature + heatSpeed >= maxTemperature)
		{
			SpawnExplosion(transform.position);
		}
		// Stopping coroutines first keeps a single CoolDown running when the new one starts.
		StopAllCoroutines();
		hitObject = Instantiate(hitPrefab, transform);
		hitObject.transform.position = hit.point;
		if (health <= 0)
		{
			SpawnExplosion(transform.position);
		}
		StartCoroutine(CoolDown());
	}

	public void Heat()
	{
		temperature += heatSpeed;
	}

	private IEnumerator CoolDown()
	{
		yield return new CustomWaitForBoolean(() => false, null, () =>
		{
			// Each run of this callback lowers the temperature by coolDownSpeed but never below 0.
			temperature = temperature - coolDownSpeed <= 0 ? 0 : temperature - coolDownSpeed;
		});
	}

	private IEnumerator BorderDestroyer()
	{
		while (true)
		{
			if (transform.localPosition.x > right + 50 || transform.localPosition.x < -right - 50)
			{
				Destroy(gameObject);
				break;
			}
			else if (transform.position.y - 50 < -top)
			{
				Destroy(gameObject);
				break;
			}
			yield return new WaitForSeconds(1f);
		}
	}

	private IEnumerator ParticleDestruction()
	{
		for (var timer = 0f; timer < 3; timer++)
		{
			yield return new WaitForSeconds(1);
		}
		Destroy(gameObject);
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.transform.tag == "Player")
		{
			PlayerStation.Instance.TakeDamage();
			var point = collision.contacts[0].point;
			SpawnExplosion(point);
		}
		if (collision.transform.tag == "Finish")
		{
			var point = collision.contacts[0].point;
			SpawnExplosion(point);
		}

	}

	private void SpawnExplosion(Vector2 particlePoint)
	{
		particle = Instantiate(destructionEffect, (Vector3)particlePoint, Quaternion.identity).GetComponent<ParticleSystem>();
		particle.GetComponent<ParticleScript>().SetColor(destructionColor);
		Destroy(gameObject);
	}

	public void MoveTo(Vector3 point)
	{
		if (!isRecycling)
		{

			isRecycling = true;
			// isRecycling lets only the first call act; clearing the velocity makes the push of 20
			// times the offset set the new direction alone.
			Vector3 dir = point - transform.position;
			myRigidbody.velocity = Vector2.zero;
			myRigidbody.AddForce(dir * 20);
		}
	}
}
