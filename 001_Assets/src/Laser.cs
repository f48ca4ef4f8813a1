/*
 * Draws a 2D laser beam from startPoint toward endPoint and, during a burst started with Space,
 * damages asteroid or waste objects it touches. Update casts a 50-unit ray and stores the hit.
 * LateUpdate reads that hit to place the line ends, aims the particles, and starts the FireLaser
 * coroutine. canFire lets only one burst and its cooldown run at a time, and timer is shared by
 * both phases and reset before each.
 */
using System.Collections;
using UnityEngine;

public class Laser : MonoBehaviour
{
    private LineRenderer lineRenderer;

    [SerializeField] private ParticleSystem laserParticles;
    
    [SerializeField] private Transform startPoint;
    [SerializeField] private Transform endPoint;

    [SerializeField] [Range(0f, 0.1f)] [Tooltip("0.1 = 1 second")] private float laserCooldown;
    [SerializeField] [Range(0.05f, 0.5f)] [Tooltip("0.1 = 1 second")] private float fireRate;

    [SerializeField] private float timer;

    [SerializeField] [Range(0f, 1f)] private float damageToAsteroids = 0.1f;

    [Space] [SerializeField] private bool canFire = true;

    private Transform hitPoint;

    [SerializeField] private GameObject hitPrefab;
    [SerializeField] private GameObject hitObject;

    private RaycastHit2D hit;

    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
    }

    void Start()
    {
        lineRenderer.enabled = false;
        lineRenderer.useWorldSpace = true;
    }

    // Update is called once per frame
    void Update()
    {
        // This runs before LateUpdate in the same frame, so the beam drawn below and the damage in
        // FireLaser use this frame's hit. 50 is the ray length.
        hit = Physics2D.Raycast(startPoint.position, endPoint.position - startPoint.position, 50);
    }

    void LateUpdate()
    {
        Vector3 point = startPoint.position;
        point.z = 0f;
        lineRenderer.SetPosition(0, point);

        // Only colliders tagged Asteroid or Waste stop the beam. Any other hit is ignored, and the
        // beam is drawn to its far point.
        if (hit.transform != null && hit.transform.tag == "Asteroid" ||
            hit.transform != null && hit.transform.tag == "Waste")
        {
            point = hit.point;
            point.z = 0f;
            lineRenderer.SetPosition(1, point);
        }
        else
        {
            // Far point is the direction scaled by 50, offset from startPoint.
            point = startPoint.position + (endPoint.position - startPoint.position) * 50;
            // Example: start (0,0) and end (0,1) give a far point of (0,50). z is flattened to
            // keep the line in the 2D plane.
            point.z = 0f;
            lineRenderer.SetPosition(1, point);
        }

        var dir = point - laserParticles.transform.position;
        // LookRotation with Vector3.forward turns the particle object so that its up axis points
        // at the beam end.
        laserParticles.transform.rotation = Quaternion.LookRotation(Vector3.forward, dir);

        // canFire is cleared before the coroutine starts, so another Space press during a burst or
        // its cooldown starts nothing.
        if (Input.GetKeyDown(KeyCode.Space) && canFire)
        {
            canFire = false;
            StartCoroutine(FireLaser());
        }
    }

    IEnumerator DelayedDestroy(GameObject objectToDestroy)
    {
        yield return new CustomWaitForSeconds(0.5f, () => Destroy(objectToDestroy));
    }

    IEnumerator FireLaser()
    {
        timer = 0f;
        // Firing phase: each pass waits 0.01 s and then adds Time.deltaTime, so timer counts frame
        // times. Damage is applied on every pass while a tagged object is hit.
        while (timer < fireRate)
        {
            lineRenderer.enabled = true;
            laserParticles.GetComponent<ParticleSystemRenderer>().sortingOrder = 22;
            if (hit.transform != null && hit.transform.tag == "Asteroid" ||
                hit.transform != null && hit.transform.tag == "Waste")
            {
                hit.transform.GetComponent<AsteroidMove>().Damage(damageToAsteroids, hit);
            }

            yield return new WaitForSeconds(0.01f);
            timer += Time.deltaTime;
        }

        timer = 0f;

        // The cooldown phase hides the beam and pushes the particles back with sortingOrder -100
        // until timer reaches laserCooldown. A laserCooldown of 0 skips this loop.
        while (timer < laserCooldown)
        {
            lineRenderer.enabled = false;
            laserParticles.GetComponent<ParticleSystemRenderer>().sortingOrder = -100;
            yield return new WaitForSeconds(0.1f);
            timer += Time.deltaTime;
        }

        // Firing is re-armed only after both phases finish.
        canFire = true;
    }
}
