/*
 * Shows or hides a set of menu buttons and a back button, based on the scene that has just loaded,
 * and lets callers toggle the buttons' interactivity. Start subscribes to SceneManager.sceneLoaded
 * and OnDestroy unsubscribes, so the handler lives only as long as the component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    
    [SerializeField] private string[] scenesWithMenu;
    [SerializeField] private List<GameObject> menuButtons;

    [Space]
    [Header("КОСТЫЛЬ УБРАТЬ")]
    [SerializeField] private GameObject backButton;

    private void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;

        MainMenuController[] mainMenuControllers = FindObjectsOfType<MainMenuController>();
        Debug.LogWarning("mainMenuControllers = " + mainMenuControllers.Length);

        // When another MainMenuController already exists, this one destroys itself and leaves
        // scene-load handling to the other instance.
        if(mainMenuControllers.Length > 1)
        {
            Destroy(gameObject);
        }
    }
    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        bool canEnableButtons = false;

        // Buttons are active only when the loaded scene's name exactly matches an entry in
        // scenesWithMenu. An empty array hides them on every scene.
        foreach(var s in scenesWithMenu) 
        {
            if(scene.name == s) {canEnableButtons = true;}
        }

        if(!canEnableButtons)
        {
            foreach(var b in menuButtons) {b.SetActive(false);}
        }
        else
        {
            foreach(var b in menuButtons) {b.SetActive(true);}
        }

        // The back button is shown on every scene except one named SpaceHub.
        backButton.SetActive(scene.name != "SpaceHub" );
    }

    public void ChangeButtonsInteractivity(bool state)
    {
        foreach(var menuButton in menuButtons)
        {
            Button button = menuButton.GetComponent<Button>();
            // Falls back to a Button on a child when the object itself has none.
            if(button==null)
                button = menuButton.GetComponentInChildren<Button>();
            button.interactable = state;
        }
    }
}
