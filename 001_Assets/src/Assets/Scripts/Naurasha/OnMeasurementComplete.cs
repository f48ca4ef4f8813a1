/*
 * Callback for a finished measurement, given BaseTaskBreaker's exit type.
 */
using Assets.Scripts.Naurasha;

namespace Assets.Scripts.Naurasha
{
    public delegate void OnMeasurementComplete(BaseTaskBreaker.ExitType exitType);
}
