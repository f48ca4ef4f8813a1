namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// pH borders of the lemonade reactions for one task: readings at or below Lowest or above
    /// Highest are incorrect, the rest fall into the bands up to Low, Middle and High.
    /// </summary>
    public struct PhAnimationBordersData : IAnimationBordersData
    {
        public string Id { get; }
        public double Lowest { get; }
        public double Low { get; }
        public double Middle { get; }
        public double High { get; }
        public double Highest { get; }

        public PhAnimationBordersData(string id, double lowest, double low, double middle, double high, double highest)
        {
            Id = id;
            Lowest = lowest;
            Low = low;
            Middle = middle;
            High = high;
            Highest = highest;
        }
    }
}
