using System;

namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// An image set as the thumbnail strip shows it; it is what is dragged onto a viewport.
    /// </summary>
    public class Thumbnail
    {
        #region Constructors
        public Thumbnail(Guid imageSet, string name)
        {
            this.ImageSet = imageSet;
            this.Name = name;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The id of the image set.
        /// </summary>
        public Guid ImageSet { get; private set; }

        /// <summary>
        /// The name shown in the thumbnail strip.
        /// </summary>
        public string Name { get; private set; }
        #endregion Properties
    }
}
