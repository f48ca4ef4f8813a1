/*
 * Singleton container of project controllers, filled from the inspector list in Awake.
 */
using UnityEngine;

public class ProjectsControllersContainer : ControllersContainer<ProjectController>
{
    public static ProjectsControllersContainer Instance { get; private set; }
    
    /// <summary>
    /// A duplicate destroys its object and returns before SetControllers, unless
    /// PreloaderContent.outOfAccount lets it take over the instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (PreloaderContent.outOfAccount)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        SetControllers();
    }

    public void ManualAwake()
    {
        Awake();
    }
}
