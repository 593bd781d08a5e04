using System;
using System.Collections.Generic;
using ZalnoVex.AnalysisApplication.ImageSet;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// Raised when the image sets of thumbnails were dropped on a viewport.
    /// </summary>
    public class ThumbnailDroppedEventArgs : EventArgs
    {
        public ThumbnailDroppedEventArgs(List<IImageSet> imageSets, ViewportViewModel viewport)
        {
            this.ImageSets = imageSets;
            this.Viewport = viewport;
        }

        public List<IImageSet> ImageSets
        {
            get;
            private set;
        }

        public ViewportViewModel Viewport
        {
            get;
            private set;
        }
    }
}
