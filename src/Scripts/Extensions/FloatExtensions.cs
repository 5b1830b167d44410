namespace Scripts.Extensions
{
    /// <summary>
    /// Range test of a single value.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        /// True when value lies between min and max, both ends included.
        /// </summary>
        public static bool InsideRange(this float value, float min, float max)
        {
            return value >= min && value <= max;
        }
    }
}
