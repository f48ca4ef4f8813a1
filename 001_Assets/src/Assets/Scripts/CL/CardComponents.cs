/*
 * Card widget that also hides its value displayer while the block is not initialized and shows it
 * otherwise.
 */
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class CardComponents : SensorWidgetComponents<SensorCardBlock, SensorCardFunctionality>
    {
        public override void SetNotInitializedStateToBlock(bool state)
        {
            base.SetNotInitializedStateToBlock(state);
            widgetSensorFunctionality.SwitchValueDisplayer(!state);
        }
    }
}
