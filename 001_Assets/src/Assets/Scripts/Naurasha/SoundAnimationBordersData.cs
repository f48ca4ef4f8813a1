namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// Upper bounds of the quiet, middle and loud sound reactions for one task.
    /// </summary>
    public struct SoundAnimationBordersData : IAnimationBordersData
    {
        public string Id { get; }
        public double Low { get; }
        public double Middle { get; }
        public double High { get; }

        public SoundAnimationBordersData(string id, double low, double middle, double high)
        {
            Id = id;
            Low = low;
            Middle = middle;
            High = high;
        }
    }
}
