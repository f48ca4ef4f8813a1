/*
 * Flies a Rigidbody2D pad toward the pointer, or in a pad button's direction, and exposes itself
 * through a static Instance. The object deactivates itself in Awake. Once activated, MoveToStart
 * pushes it toward startPosition, and a coroutine sets isReady when it is within 1 unit; only then
 * does FixedUpdate apply forces. Entering and leaving "Egg"-tagged triggers starts and ends
 * heating on the EggOnHolder. MakeScreenshot touches an item when the snake and the egg are both
 * fully visible from the second camera.
 */
using System.Collections;
using UnityEngine;

public class PadFlyController : MonoBehaviour
{
    private static PadFlyController instance;
    public static PadFlyController Instance
    {
        get { return instance; }
    }

    [SerializeField]
    private int force = 10;
    [SerializeField]
    private int antiForce = 10;

    private Vector2 direction = Vector2.zero;

    [SerializeField]
    private Rigidbody2D myRigidbody;

    [Space]
    [SerializeField]
    private Transform startPosition;

    [SerializeField]
    private EggOnHolder eggOnHolder;

    [Space]
    [SerializeField]
    private Camera secondCamera;
    [SerializeField]
    private RectTransform snake;
    [SerializeField]
    private RectTransform egg;
    [SerializeField]
    private Item snakeAndEgg;


    private Vector3 mousePosition;
    private bool mousePressed = false;

    private bool isReady = false;
    public bool buttonPressed = false;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(instance);
        }

        // Deactivated whatever the singleton check decided; the instance field is already set, so
        // Instance works before activation.
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // While a pad button is held, pointer input is ignored so that the button's direction is
        // not overwritten by the mouse.
        if (!buttonPressed)
        {
            mousePressed = Input.GetMouseButton(0);

            mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            direction = GetDirection(mousePosition);
        }
    }

    private void FixedUpdate()
    {
        if (!isReady) return;

        if (mousePressed || buttonPressed)
        {
            myRigidbody.AddForce(direction* force * Time.deltaTime);
        }
        else
        {
            // Without input, velocity decays toward zero each physics step and snaps to zero once
            // both axes are below 0.5.
            myRigidbody.velocity = Vector2.Lerp(myRigidbody.velocity, Vector2.zero, antiForce * Time.deltaTime);

            if (Mathf.Abs(myRigidbody.velocity.x) < 0.5f && Mathf.Abs(myRigidbody.velocity.y) < 0.5f)
            {
                myRigidbody.velocity = Vector2.zero;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Egg")
        {
            eggOnHolder.StartHeating();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Egg")
        {
            eggOnHolder.EndHeating();
        }
    }

    public void MoveToStart()
    {
        myRigidbody.AddForce(GetDirection(startPosition.position) * 100);

        StartCoroutine(CheckIfCloseToStart());
    }

    private IEnumerator CheckIfCloseToStart()
    {
        while (Vector3.Distance(startPosition.position, transform.position) > 1f)
        {
            // Checks twice a second, so isReady can lag arrival by up to half a second.
            yield return new CustomWaitForSeconds(0.5f);
        }

        isReady = true;
    }

    private Vector3 GetDirection(Vector3 target)
    {
        return (target - transform.position).normalized;
    }

    public void MakeScreenshot()
    {
        if (snake.IsFullyVisibleFrom(secondCamera) && egg.IsFullyVisibleFrom(secondCamera))
        {
            snakeAndEgg.Touch();
        }
    }

    public void ControlButtonsDown(Vector2 directionVector)
    {
        // Pad directions are scaled by 0.03, so a (1,0) button gives (0.03,0), against the unit
        // vector GetDirection returns for the mouse.
        direction = directionVector * 0.03f;
        buttonPressed = true;
    }

    public void ControlButtonsUp()
    {
        buttonPressed = false;
    }
}
