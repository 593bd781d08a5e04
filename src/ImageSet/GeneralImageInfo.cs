namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// Size information shared by every frame of an image set.
    /// </summary>
    public class GeneralImageInfo
    {
        #region Constructors
        public GeneralImageInfo(int imageWidth, int imageHeight)
        {
            this.ImageWidth = imageWidth;
            this.ImageHeight = imageHeight;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Width of a frame in pixels.
        /// </summary>
        public int ImageWidth { get; private set; }

        /// <summary>
        /// Height of a frame in pixels.
        /// </summary>
        public int ImageHeight { get; private set; }
        #endregion Properties
    }
}
