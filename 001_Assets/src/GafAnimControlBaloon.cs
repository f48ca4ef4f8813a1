/*
 * Turns the Animator on only while the main camera's viewport position of the object lies within x
 * -0.15..1.15 and y -0.5..1.5. MakeVisible must be called from outside after Start has cached the
 * Animator and camera.
 */
using UnityEngine;

/// <summary>
/// Включает аниматор, только когда объект находится рядом с областью видимости камеры
/// </summary>
public class GafAnimControlBaloon : MonoBehaviour
{
    protected Animator animator;
    private Camera cameraMain;
    private Vector3 position;

    protected virtual void Start()
    {
        animator = GetComponent<Animator>();
        cameraMain = Camera.main;
    }

    public virtual void MakeVisible()
    {
        position = cameraMain.WorldToViewportPoint(transform.position);
        if (position.x >= -0.15f && position.x <= 1.15f && position.y >= -0.5f && position.y <= 1.5f)
        {
            animator.enabled = true;
        }
        else
        {
            animator.enabled = false;
        }
    }
}
