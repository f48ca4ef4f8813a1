/*
 * Holds a float scale factor that starts at 1. Newtonsoft serializes it through its private
 * setter.
 */
using Newtonsoft.Json;

namespace CL.Blocks.CustomTable
{
    public class FractionOfAverageSizeElement
    {
        [JsonProperty]
        public float Value { get; private set; } = 1f;

        public void ModifyExistingFraction(float modifyingCoeff)
        {
            // Factors compound: starting at 1, two calls with 0.5 give 0.25.
            Value *= modifyingCoeff;
        }

        public void SetNewFraction(float newFraction)
        {
            Value = newFraction;
        }
    }
}
