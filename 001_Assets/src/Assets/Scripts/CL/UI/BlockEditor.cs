/*
 * Toggles this panel's own GameObject, taking its active-in-hierarchy state as the current state.
 */
using UnityEngine;


namespace Assets.Scripts.CL.UI
{
    public class BlockEditor : MonoBehaviour
    {
        [SerializeField] private Block block;

        public void SetEditPanelState()
        {
            gameObject.SetActive(!gameObject.activeInHierarchy);
        }
    }
}
