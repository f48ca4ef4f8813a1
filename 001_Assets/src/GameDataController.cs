/*
 * Holds one LocationController per location id, built from the serialized list, and routes task
 * requests to the matching controller. PrepareLocation keeps the tasks of only one location alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameDataController : MonoBehaviour {
    public static GameDataController gameDataComtroller { get; private set; }
    public readonly Dictionary<string, LocationController> locationControllers = new Dictionary<string, LocationController>();

    [SerializeField]
    List<LocationController> controllers;

    public bool ReadinessControllerById(string location) {
        // An unknown id gives false instead of throwing.
        return locationControllers.ContainsKey(location) && locationControllers[location].isReady;
    }

	/// <summary>
	/// A copy that arrives while another instance exists destroys itself, unless
	/// PreloaderContent.outOfAccount is true; in that case it takes over and builds its own map.
	/// </summary>
	void Awake() {
		if (gameDataComtroller == null) {
			Init();
		} else if (gameDataComtroller != this) {
			if (PreloaderContent.outOfAccount == false) {
				Destroy(gameObject);
			}
			else {
				Init();
			}
		}
	}

	void Init() {
		gameDataComtroller = this;
		foreach (var controller in controllers) {
			// Dictionary.Add throws ArgumentException when two controllers share an id.
			locationControllers.Add(controller.id, controller);
		}
	}

    public void AddManager(Component owner, string location, LocationController.UseTasks useTasks) {
        GetController(location).SetManager(owner, useTasks);
    }

    
    public void GetTasks(string location, LocationController.UseTasks useTasks, Action callback = null) {
        GetController(location).GetTasks(useTasks, callback);
    }

    public LocationController GetController(string location) {
        return !locationControllers.ContainsKey(location) ? null : locationControllers[location];
    }


    /// <param name="location">id of location, to prepare</param>
    public void PrepareLocation(string location) {
        LocationController controller = GetController(location);
        // The tasks of every other location are destroyed before this location's tasks are
        // created.
        foreach (string id in locationControllers.Keys.Where(s => s != location)) {
            GetController(id).DestroyTasks();
        }

        controller.CreateTasks();
    }
}
