/*
 * A click toggles selection of this object's level on the shared LevelMap. Clicking the selected
 * level unselects it and hides this window. Clicking any other level makes this window the active
 * info window and selects the level. Any active info window is closed first, and the play button
 * is enabled only when the level ends up selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelMapShowInfoObject : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] protected Window window;
    
    [SerializeField] protected GameObject levelObject;

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // Selection is read before anything changes, and every later step acts on this click-time
        // value.
        var thisIsSelect = LevelMap.Instance.CheckLevelSelection(levelObject.GetComponent<LevelSelectGUI>());

        if (LevelMap.Instance.ActiveInfoWindowState)
        {
            LevelMap.Instance.ActiveInfoWindowState = false;
        }
        
        if (thisIsSelect)
        {
            LevelMap.Instance.UnSelectLevel();
        }
        else
        {
            LevelMap.Instance.SetActiveInfoWindow(window);
            LevelMap.Instance.SelectLevel(levelObject);
        }
       
        window.SetActive(!thisIsSelect);
        
        LevelMap.Instance.SetPlayButtonInteractable(!thisIsSelect);
    }
}
