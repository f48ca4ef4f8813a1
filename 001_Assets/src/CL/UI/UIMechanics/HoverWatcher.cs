using UnityEngine;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    /// <summary>
    /// класс для получения команд отслеживания входа и выхода курсора мыши в определенное место
    /// <para>место обозначено как прямоугольник</para>
    /// </summary>
    //Навык 2 уровня
    public class HoverWatcher : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private System.Action onPointerEnter;
        private System.Action onPointerExit;
        /// <summary>
        /// Must be called before the pointer first enters or leaves, since the handlers call these
        /// actions without a null check.
        /// </summary>
        public void Init(System.Action onPointerEnter, System.Action onPointerExit)
        {
            this.onPointerEnter = onPointerEnter;
            this.onPointerExit = onPointerExit;
        }
        /// <summary>
        /// вызывается при входе курсора в определенное место
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Throws if Init has not been called.
            onPointerEnter();
        }
        /// <summary>
        /// вызывается при выходе курсора из определенного места
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerExit(PointerEventData eventData)
        {
            onPointerExit();
        }
    }
}
