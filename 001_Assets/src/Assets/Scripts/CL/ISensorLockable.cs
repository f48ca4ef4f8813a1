/*
 * Reports the sensor a widget has chosen, whether it is live, and its channel indexes, plus every
 * attached live sensor mapped to its active channel indexes.
 */
using System.Collections.Generic;

namespace Assets.Scripts.CL
{
    public interface ISensorLockable
    {
        (bool IsLivingSensor, ChosenSensorData chosenSensorData, List<int> channelsIndexes) GetChosenSensorData ();
        Dictionary<ChosenSensorData, List<int>> GetAllAttachedLiveSensorsWithActiveChannels();
    }
}
