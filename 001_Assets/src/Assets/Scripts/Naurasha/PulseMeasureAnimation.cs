namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// The pulse lab has no reaction animation: the guide only speaks the result.
    /// </summary>
    public class PulseMeasureAnimation : IMeasureAnimation
    {
        public void Init()
        {
        }

        public void Play(double sensorValue, BoyAnimations boyAnimations)
        {
        }
    }
}
