/*
 * Generic base for components that hold a set of named persistables keyed by Id and load or
 * download them as a group. A subclass fills controllers from the inspector list through
 * SetControllers or SetBuildControllers. Start loads every active entry, and DownloadControllers
 * passes each active entry to ContentVersionController so its completion counts toward the content
 * update.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ControllersContainer<T> : MonoBehaviour where T : NamedPersistable
{
    [SerializeField]
    protected List<NamedPersistable> listNamedPersistables;

    public Dictionary<string, T> controllers;

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id.
    /// </summary>
    public T CurrentController(string id)
    {
        return controllers[id];
    }

    private void Start()
    {
        LoadControllers();
    }

    public void LoadControllers()
    {
        // controllers must be filled before Start runs; SetControllers leaves it unassigned when
        // the inspector list is empty.
        foreach (var controller in controllers.Values.Where(controller => controller is not null && VersionController.Instance.IsComponentActive(controller)))
        {
            controller.Load();
        }
    }

    public virtual void DownloadControllers()
    {
        foreach (T project in controllers.Values.Where(_project =>
                     _project is not null && VersionController.Instance.IsComponentActive(_project)))
        {
            ContentVersionController.Instance.DownloadPersistable(project);
        }
    }

    public void SetControllers()
    {
        if (listNamedPersistables is not null && listNamedPersistables.Count > 0)
        {
            controllers = new Dictionary<string, T>();
            // Finding all controllers
            foreach (var key in listNamedPersistables.Where(project => project != null))
            {
                // The cast throws if an entry is not of type T, and Add throws when two entries
                // share an Id.
                var controller = (T) key;
                controllers.Add(controller.Id, controller);
            }
        }
    }
    /// <summary>
    /// Same as SetControllers, but keeps only the entries the given VersionController marks active.
    /// </summary>
    public void SetBuildControllers(VersionController versionController)
    {
        if (listNamedPersistables is not null && listNamedPersistables.Count > 0)
        {
            controllers = new Dictionary<string, T>();
            // Finding all active controllers
            foreach (var key in listNamedPersistables.Where(project => project != null))
            {
                var controller = (T) key;
                if (!versionController.IsComponentActive(controller))
                {
                    continue;
                }

                controllers.Add(controller.Id, controller);
            }
        }
    }
}
