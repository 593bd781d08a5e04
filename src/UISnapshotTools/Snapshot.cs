using System;
using System.Windows.Media.Imaging;

namespace ZalnoVex.AnalysisApplication.UISnapshotTools
{
    /// <summary>
    /// A picture taken of a control and the image set it shows.
    /// </summary>
    public class Snapshot
    {
        #region Constructors
        public Snapshot(BitmapSource image, Guid imageSetId)
        {
            this.Image = image;
            this.ImageSetId = imageSetId;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The picture.
        /// </summary>
        public BitmapSource Image { get; private set; }

        /// <summary>
        /// The image set shown in the picture.
        /// </summary>
        public Guid ImageSetId { get; private set; }
        #endregion Properties
    }
}
