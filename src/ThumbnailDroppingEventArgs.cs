using System;
using System.Collections.Generic;
using ZalnoVex.AnalysisApplication.ImageSet;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// Raised before thumbnails dropped on a viewport are resolved; a handler sets Cancel to refuse
    /// the drop.
    /// </summary>
    public class ThumbnailDroppingEventArgs : EventArgs
    {
        public ThumbnailDroppingEventArgs(List<Thumbnail> thumbnails, ViewportViewModel viewport)
        {
            this.Thumbnails = thumbnails;
            this.Viewport = viewport;
        }

        public List<Thumbnail> Thumbnails
        {
            get;
            private set;
        }

        public ViewportViewModel Viewport
        {
            get;
            private set;
        }

        public bool Cancel
        {
            get;
            set;
        }
    }
}
