/*
 * Holds one task's four temperature bounds as a read-only value;
 * MeasureAnimationTools.GetBordersData finds it by Id and falls back to the default entry when no
 * task id matches.
 */
namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// Temperature borders of the cold-to-very-hot reactions for one task.
    /// </summary>
    public struct TemperatureAnimationBordersData : IAnimationBordersData
    {
        public string Id { get; }
        public double Lowest { get; }
        public double Low { get; }
        public double High { get; }
        public double Highest { get; }

        /// <summary>
        /// Stores the bounds as given, without checking that they rise from lowest to highest.
        /// </summary>
        public TemperatureAnimationBordersData(string id, double lowest, double low, double high, double highest)
        {
            Id = id;
            Lowest = lowest;
            Low = low;
            High = high;
            Highest = highest;
        }
    }
}
