namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// The look-up table that turns stored sample values into display values.
    /// </summary>
    public interface IProcessingResult
    {
        /// <summary>
        /// Display value 0..255 for each stored value; index 0 is <see cref="MinValue"/>.
        /// </summary>
        int[] LookUpTable { get; }

        /// <summary>
        /// The stored value that index 0 of the table stands for.
        /// </summary>
        int MinValue { get; }

        /// <summary>
        /// 0 for unsigned samples, 1 for signed ones.
        /// </summary>
        int PixelRepresentation { get; }
    }
}
