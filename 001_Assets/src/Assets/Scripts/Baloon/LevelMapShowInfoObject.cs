using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Clicking a level on the map toggles its selection; a second click on the selected level
    /// deselects it and hides its info window.
    /// </summary>
    public class LevelMapShowInfoObject : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] protected Window window;
        [SerializeField] protected GameObject levelObject;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Selection is read before any change, so the rest of the method acts on the state
            // prior to this click.
            bool selectionState = LevelMap.Instance.CheckLevelSelection(levelObject.GetComponent<LevelSelectGUI>());

            if (LevelMap.Instance.ActiveInfoWindowState)
            {
                // Any open info window is closed first so at most one stays active.
                LevelMap.Instance.ActiveInfoWindowState = false;
            }

            if (!selectionState)
            {
                LevelMap.Instance.SetActiveInfoWindow(window);
                LevelMap.Instance.SelectLevel(levelObject);
            }
            else
            {
                LevelMap.Instance.UnSelectLevel();
            }

            // Window visibility and play button both follow the new selection: shown and
            // interactable only when the level became selected.
            window.SetActive(!selectionState);
            LevelMap.Instance.SetPlayButtonInteractable(!selectionState);
        }
    }
}
