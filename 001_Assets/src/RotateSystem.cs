/*
 * Each frame multiplies the rotation by a small z-axis quaternion scaled by speed and frame time.
 */
using UnityEngine;

public class RotateSystem : MonoBehaviour
{
    [SerializeField]
    private float speed;

    void Update()
    {
        transform.rotation *= new Quaternion(0,0, speed*Time.deltaTime, 1);
    }
}
