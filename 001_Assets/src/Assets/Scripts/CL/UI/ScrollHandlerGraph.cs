/*
 * Pans a graph every frame while its scrollbar is held, at a speed proportional to the distance
 * from the center.
 */
using UnityEngine;


namespace Assets.Scripts.CL.UI
{
    public class ScrollHandlerGraph : ScrollHandlerBase
    {
        [SerializeField] GraphSensorFunctionality graphBlock;
        const int SPEED_COEFF_FOR_SCROLLING = 130;

        void Update()
        {
            if (!isHolding)
            {
                return;
            }

            // For example, a value of 1 gives (1 - 0.5) * 130 = 65 and drags by -65; the negative
            // sign reverses the direction of the bar.
            float pointForScrolling = (scrollbar.value - CENTER_OF_SCROLLBAR) * SPEED_COEFF_FOR_SCROLLING; 
            graphBlock.DragGraph(-pointForScrolling);
        }
    }
}
