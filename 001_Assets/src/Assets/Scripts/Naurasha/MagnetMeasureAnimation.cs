namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// The magnet lab has one finish reaction whatever the reading.
    /// </summary>
    public class MagnetMeasureAnimation : IMeasureAnimation
    {
        private const string MAGNET_SPEC_ANIM = "Boy_Magnet_Finish";

        public void Init()
        {
        }

        public void Play(double sensorValue, BoyAnimations boyAnimations)
        {
            boyAnimations.Play(MAGNET_SPEC_ANIM);
        }
    }
}
