namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// A look-up table that maps the stored values from the lowest to the highest sample of a set
    /// linearly onto the display values 0..255.
    /// </summary>
    public class LinearLookUpTable : IProcessingResult
    {
        #region Constructors
        /// <summary>
        /// Creates the table for samples from <paramref name="minValue"/> to
        /// <paramref name="maxValue"/>: the lowest maps to 0, the highest to 255. When both are
        /// alike the table has one entry, 0.
        /// </summary>
        public LinearLookUpTable(int minValue, int maxValue)
        {
            int range = maxValue - minValue;
            int[] lookUpTable = new int[range + 1];
            for (int i = 1; i <= range; i++)
            {
                lookUpTable[i] = (int)((i * 255L + range / 2) / range);
            }
            this.MinValue = minValue;
            this.LookUpTable = lookUpTable;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Display value 0..255 for each stored value; index 0 is <see cref="MinValue"/>.
        /// </summary>
        public int[] LookUpTable { get; private set; }

        /// <summary>
        /// The lowest sample of the set.
        /// </summary>
        public int MinValue { get; private set; }

        /// <summary>
        /// Always 0: PGM samples are unsigned.
        /// </summary>
        public int PixelRepresentation => 0;
        #endregion Properties
    }
}
