using System;
using System.Collections.Generic;

namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// A set of frames over slices (space frames) and phases (time frames).
    /// </summary>
    public interface IImageSet
    {
        /// <summary>
        /// The id the set is registered under in the <see cref="ImageSetManager"/>.
        /// </summary>
        Guid ImageSetID { get; }

        /// <summary>
        /// The examination the set belongs to; sets of one examination share it.
        /// </summary>
        string ExaminationID { get; }

        /// <summary>
        /// True while the set's samples are being read.
        /// </summary>
        bool IsLoading { get; set; }

        /// <summary>
        /// The frames, space-major: index = (slice - 1) * TimeFramesCount + (phase - 1).
        /// </summary>
        IList<IImageFrame> Frames { get; }

        /// <summary>
        /// Number of phases per slice.
        /// </summary>
        int TimeFramesCount { get; }

        /// <summary>
        /// Number of slices.
        /// </summary>
        int SpaceFramesCount { get; }

        /// <summary>
        /// Flat index of the frame to show first; -1 when the file gives none.
        /// </summary>
        int InitialFrameNumber { get; }

        /// <summary>
        /// Frames per second of the play loop; -1 when the file gives none.
        /// </summary>
        int LoopSpeed { get; }

        /// <summary>
        /// True once every frame's samples are read.
        /// </summary>
        bool FramesConverted { get; }

        /// <summary>
        /// The look-up table computed from the set's samples.
        /// </summary>
        IProcessingResult CalculatedLut { get; }

        /// <summary>
        /// Size of the set's frames.
        /// </summary>
        GeneralImageInfo GeneralImageInfo { get; }

        /// <summary>
        /// Raised when the frames or the look-up table change, e.g. after a reload.
        /// </summary>
        event EventHandler ChangedEvent;
    }
}
