/*
 * Moves a Scrollbar downward each frame by speed × deltaTime and stops once its value falls below
 * 0.01; Restart jumps back to the top (value 1) and resumes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoScrollBar : MonoBehaviour
{
    public float speed = 30f;
    public float pauseTime = 0.5f;
    private Scrollbar scrollbar;
    private float pausedAt;
    private float delta;
    private bool isPaused = false;

    void Awake()
    {
       scrollbar = GetComponent<Scrollbar>(); 
    }

    public void Restart()
    {
        isPaused = false;
        scrollbar.value = 1; 
    }

    public void Pause()
    {
        isPaused = true; 
    }

    void Update()
    {
        // This pauses once, and after that only Restart clears isPaused.
        if (scrollbar.value < 0.01f && !isPaused)
        {
            Pause();
            return;
        }

        if (!isPaused)
        {
            delta = Time.deltaTime * speed;
            scrollbar.value -= delta;
        }
    }
}
