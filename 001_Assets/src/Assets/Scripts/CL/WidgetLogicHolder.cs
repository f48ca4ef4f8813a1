/*
 * Gives access to a widget's block logic and its optional sensor logic.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class WidgetLogicHolder : MonoBehaviour
    {
        [Header("Логика блока"), SerializeField]
        private Block block;

        [Header("Логика сенсора (может быть пустой при отсутствии)"), SerializeField]
        private WidgetSensorFunctionality widgetSensorFunctionality;

        public Block GetBlockLogic() => block;

        public (bool, WidgetSensorFunctionality) TryGetSensorLogic() =>
            widgetSensorFunctionality == null ? (false, null) : (true, widgetSensorFunctionality);
    }
}
