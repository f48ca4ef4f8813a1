/*
 * Swings the station back and forth around z between rightAngle and leftAngle at speed degrees per
 * second, and shows health on a slider. Instance holds the last station awakened.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerStation : MonoBehaviour
{
    [SerializeField][Range(0f, 50f)] private float speed;
    [SerializeField][Range(-90, -1)] private float rightAngle;
    [SerializeField][Range(1, 90)] private float leftAngle;
    [SerializeField] private PolygonCollider2D stationCollider;
    int isRight = -1;
    public static PlayerStation Instance;

    private Quaternion rotMin;
    private Quaternion rotMax;

    [SerializeField] [Range(0, 10)] private float health;
    [SerializeField] private Slider healthBar;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        rotMin = Quaternion.Euler(new Vector3(0, 0, rightAngle));
        rotMax = Quaternion.Euler(new Vector3(0, 0, leftAngle));
    }

    // Update is called once per frame
    void Update()
    {
        // Scales health onto the slider: health 10 fills the bar to 1, and health 5 to 0.5.
        healthBar.value = health * 0.1f;
        // Compares quaternion z components, which equal sin(angle/2), so a rightAngle of -45 gives
        // rotMin.z of about -0.38. The direction flips only when the rotation has passed the limit
        // it is moving toward.
        if (transform.rotation.z < rotMin.z && isRight < 0 || isRight > 0 && transform.rotation.z > rotMax.z)
        {
            isRight *= -1;
        }
        
        transform.Rotate(new Vector3(0, 0, isRight * speed) * Time.deltaTime);

       
    }

    public void TakeDamage()
    {
        // Subtracts one per call. The Range attribute only constrains the value set in the
        // Inspector.
        health -= 1f;
    }
}
