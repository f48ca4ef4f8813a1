namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// The pressure lab has no reaction animation: the guide only speaks the result, and the free-mode
    /// bar shows the pressure.
    /// </summary>
    public class PowerMeasureAnimation : IMeasureAnimation
    {
        public void Init()
        {
        }

        public void Play(double sensorValue, BoyAnimations boyAnimations)
        {
        }
    }
}
