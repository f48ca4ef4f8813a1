namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// Upper bounds of the zero, low and middle electricity reactions for one task.
    /// </summary>
    public struct ElectricityAnimationBordersData : IAnimationBordersData
    {
        public string Id { get; }
        public double Low { get; }
        public double Middle { get; }
        public double High { get; }

        public ElectricityAnimationBordersData(string id, double low, double middle, double high)
        {
            Id = id;
            Low = low;
            Middle = middle;
            High = high;
        }
    }
}
