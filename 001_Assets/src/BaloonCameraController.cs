/*
 * Makes the camera follow the baloon with a framing that depends on whether it is rising or
 * falling. Awake keeps the first instance in the static property, and later copies do not replace
 * it. Start snaps the camera into place through FindBaloon. Each FixedUpdate then compares the
 * baloon's rounded height with the previous step to set downFlight, and eases the camera toward a
 * point below the baloon when falling or above it otherwise. The camera's z is kept unchanged.
 */
using UnityEngine;

public class BaloonCameraController : MonoBehaviour
{
    public static BaloonCameraController instance { get; private set; }

    [SerializeField] private Transform baloon;
    public bool downFlight;

    private float damping = 3.5f;

    private Vector2 offset = new Vector2(30f, 15f);
    private float correctionCameraY = 10f;

    public Vector3 CurrentPositionCamera => transform.position;

    private int lastY;

    private Vector3 target;
    private Vector3 currentPosition;
    private int currentY;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void Start()
    {
        FindBaloon(downFlight);
    }

    /// <summary>
    /// Резкий поиск шара без анимации
    /// </summary>
    /// <param name="down">Флаг, снижается шар или нет</param>
    public void FindBaloon(bool down)
    {
        // Seeds lastY so the first FixedUpdate compares against the current height instead of
        // zero.
        lastY = Mathf.RoundToInt(baloon.position.y);
        if(down)
        {
            // While falling, the camera sits 4*10+15 = 55 units below the baloon and 30 units to
            // the side.
            transform.position = 
                new Vector3(baloon.position.x + offset.x, baloon.position.y - 4* correctionCameraY - offset.y, transform.position.z);
        }
        else
        {
            transform.position =
               new Vector3(baloon.position.x + offset.x, baloon.position.y + correctionCameraY + offset.y, transform.position.z);
        }
    }

    private void FixedUpdate()
    {
        currentY = Mathf.RoundToInt(baloon.position.y);
        // Heights are rounded to whole units, so equal rounded heights count as rising and a
        // hovering baloon gets the upper framing.
        if (currentY >= lastY)
        {
            downFlight = false;
        }
        else if (currentY < lastY)
        {
            downFlight = true;
        }
        lastY = Mathf.RoundToInt(baloon.position.y);

        if(downFlight)
        {
            // The target is itself only a fraction (damping*fixedDeltaTime, e.g. 3.5*0.02 = 0.07)
            // of the way from a point 10 above the baloon to the final framing, and the camera
            // then moves the same fraction toward it.
            target = 
                Vector3.Lerp(new Vector3(baloon.position.x + offset.x, baloon.position.y + correctionCameraY, transform.position.z),
                new Vector3(baloon.position.x + offset.x, baloon.position.y - 4 * correctionCameraY - offset.y, transform.position.z),
                damping * Time.fixedDeltaTime);
        }
        else
        {
            target =
                Vector3.Lerp(new Vector3(baloon.position.x + offset.x, baloon.position.y + correctionCameraY, transform.position.z),
                new Vector3(baloon.position.x + offset.x, baloon.position.y + correctionCameraY + offset.y, transform.position.z),
                damping * Time.fixedDeltaTime);
        }

        // Красивое сглаживание на перемещение
        currentPosition = Vector3.Lerp(transform.position, target, damping * Time.fixedDeltaTime);
        transform.position = currentPosition;
    }

}
