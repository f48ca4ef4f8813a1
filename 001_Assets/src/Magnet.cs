/*
 * Draws a tractor beam from startPoint toward endPoint and, while the M key is held, pulls objects
 * tagged Waste toward recyclePoint. Update casts a 100-unit ray and lays out the line. LateUpdate
 * runs later in the same frame and uses that hit to decide whether to show the beam and move the
 * target.
 */
using UnityEngine;

public class Magnet : MonoBehaviour
{
    private LineRenderer lineRenderer;
    
    [SerializeField] private Transform startPoint;
    [SerializeField] private Transform endPoint;
    [SerializeField] private Transform recyclePoint;

    [SerializeField] private float timer;

    [SerializeField] private bool canFire = true;
    private Transform hitPoint;
    RaycastHit2D hit;
    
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
        hit = Physics2D.Raycast(startPoint.position, endPoint.position - startPoint.position, 100);
        
        Vector3 point = startPoint.position;
        point.z = 0f;
        lineRenderer.SetPosition(0, point);
        
        // Unlike the laser, any collider stops this beam, whatever its tag.
        if(hit.transform != null)
        {
            point = hit.point;
            point.z = 0f;
            lineRenderer.SetPosition(1, point);
        }
        else
        {
            // Far point is the direction scaled by 100, offset from startPoint.
            point = startPoint.position + (endPoint.position - startPoint.position) * 100;
            // Example: start (2,0) and end (3,0) give a far point of (102,0).
            point.z = 0f;
            lineRenderer.SetPosition(1, point);
        }
    }
    
    void LateUpdate()
    {
        
        // GetKey is true on every frame the key is held, so MoveTo is called again on each frame
        // the beam rests on a Waste object.
        if (Input.GetKey(KeyCode.M))
        {
            canFire = false;
            lineRenderer.enabled = true;
            
            if (hit.transform != null && hit.transform.tag == "Waste")
            {
                hit.transform.GetComponent<AsteroidMove>().MoveTo(recyclePoint.position);
            }
        }
        else
        {
            lineRenderer.enabled = false;
        }
    }
}
