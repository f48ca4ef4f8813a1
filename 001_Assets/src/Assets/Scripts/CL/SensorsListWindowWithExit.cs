/*
 * Base for sensor list windows that hide their content when the exit button is pressed and can
 * move themselves under the tools canvas.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public abstract class SensorsListWindowWithExit : MonoBehaviour
    {
        [SerializeField] protected GameObject content;
        [SerializeField] protected RectTransform ownRect;


        [SerializeField] private Button exitButton;


        protected void Awake()
        {
            exitButton.onClick.RemoveAllListeners();
            exitButton.onClick.AddListener(Exit);
        }

        protected void Exit()
        {
            // Only the content object is hidden; this component's GameObject stays active.
            content.SetActive(false);
        }

        protected void SetCanvasForToolsAsParent()
        {
            transform.SetParent(MainParentHolder.Instance.GetCanvasForToolsTransform());

            // Zero offsets make the rect fill its anchors inside the new parent.
            ownRect.offsetMax = Vector2.zero;
            ownRect.offsetMin = Vector2.zero;
        }
    }
}
