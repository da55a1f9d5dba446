namespace FeatureTunableWhite
{
    /// <summary>
    /// A pair of bounds, such as the keys of two reference points.
    /// </summary>
    public class Range<TMin, TMax>
    {
        public Range(TMin min, TMax max)
        {
            this.Min = min;
            this.Max = max;
        }

        public TMin Min { get; }
        public TMax Max { get; }
    }
}
