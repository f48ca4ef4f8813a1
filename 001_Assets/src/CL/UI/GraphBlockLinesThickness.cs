namespace CL.UI
{
    /// <summary>
    /// Класс для табличного блока от 0 до 1, который будет формировать их в границы линий графического блока
    /// </summary>
    public static class GraphBlockLinesThickness
    {
        public const float MIN_PERCENT_LIMIT = 0f;
        private const float MAX_PERCENT_LIMIT = 1f;

        /// <summary>
        /// Linear interpolation: min 2, max 6, percent 0.25 gives 2 + 4 × 0.25 = 3. The percent is
        /// not clamped, so check it with IsInPercentRange first.
        /// </summary>
        public static float GetThicknessByPercent(float minLimit, float maxLimit, float thicknessPercent)
        {
            var percentPointLength = maxLimit - minLimit;
            var resultThicknessPercent = percentPointLength * thicknessPercent;

            return minLimit + resultThicknessPercent;
        }

        /// <summary>
        /// Both ends are included: 0 and 1 are valid.
        /// </summary>
        public static bool IsInPercentRange(float thicknessPercent)
        {
            if (thicknessPercent >= MIN_PERCENT_LIMIT && thicknessPercent <= MAX_PERCENT_LIMIT)
            {
                return true;
            }
            return false;
        }
    }
}
