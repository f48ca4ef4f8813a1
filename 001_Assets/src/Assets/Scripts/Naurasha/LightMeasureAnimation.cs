namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// The light lab has one finish reaction whatever the reading.
    /// </summary>
    public class LightMeasureAnimation : IMeasureAnimation
    {
        private const string LIGHT_SPEC_ANIM = "Boy_Light_Finish";

        public void Init()
        {
        }

        public void Play(double sensorValue, BoyAnimations boyAnimations)
        {
            boyAnimations.Play(LIGHT_SPEC_ANIM);
        }
    }
}
