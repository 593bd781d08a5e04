using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// An image set read from PGM files: each file is a slice (space frame), the images in a file
    /// are its phases (time frames).
    /// </summary>
    public class PgmImageSet : IImageSet
    {
        #region Fields
        private readonly List<ImageFrame> m_ImageFrames;
        private volatile bool m_IsLoading;
        private volatile bool m_FramesConverted;
        private volatile IProcessingResult m_CalculatedLut;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Creates a set of the given frames, stored space-major, one slice for each file.
        /// </summary>
        public PgmImageSet(Guid imageSetId, string examinationId, IList<string> filePaths, int timeFramesCount,
                           GeneralImageInfo generalImageInfo, List<ImageFrame> frames)
        {
            this.ImageSetID = imageSetId;
            this.ExaminationID = examinationId;
            this.FilePaths = new ReadOnlyCollection<string>(filePaths);
            this.SpaceFramesCount = filePaths.Count;
            this.TimeFramesCount = timeFramesCount;
            this.GeneralImageInfo = generalImageInfo;
            this.m_ImageFrames = frames;
            this.Frames = new List<IImageFrame>(frames).AsReadOnly();
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Raised when the frames or the look-up table change, e.g. after a reload.
        /// </summary>
        public event EventHandler ChangedEvent;
        #endregion Events

        #region Properties
        /// <summary>
        /// The id the set is registered under in the <see cref="ImageSetManager"/>.
        /// </summary>
        public Guid ImageSetID { get; private set; }

        /// <summary>
        /// The full path of the folder that holds the set's file or folder.
        /// </summary>
        public string ExaminationID { get; private set; }

        /// <summary>
        /// True while the set's samples are being read.
        /// </summary>
        public bool IsLoading
        {
            get => this.m_IsLoading;
            set => this.m_IsLoading = value;
        }

        /// <summary>
        /// The frames, space-major: index = (slice - 1) * TimeFramesCount + (phase - 1).
        /// </summary>
        public IList<IImageFrame> Frames { get; private set; }

        /// <summary>
        /// Number of images in each file.
        /// </summary>
        public int TimeFramesCount { get; private set; }

        /// <summary>
        /// Number of files.
        /// </summary>
        public int SpaceFramesCount { get; private set; }

        /// <summary>
        /// Always -1: a PGM file names no initial frame.
        /// </summary>
        public int InitialFrameNumber => -1;

        /// <summary>
        /// Always -1: a PGM file gives no loop speed.
        /// </summary>
        public int LoopSpeed => -1;

        /// <summary>
        /// True once every frame's samples are read.
        /// </summary>
        public bool FramesConverted => this.m_FramesConverted;

        /// <summary>
        /// The look-up table computed from the set's samples.
        /// </summary>
        public IProcessingResult CalculatedLut => this.m_CalculatedLut;

        /// <summary>
        /// Size of the set's frames.
        /// </summary>
        public GeneralImageInfo GeneralImageInfo { get; private set; }

        /// <summary>
        /// The files of the slices, in slice order.
        /// </summary>
        internal IList<string> FilePaths { get; private set; }

        /// <summary>
        /// The frames as this assembly fills them; same order as <see cref="Frames"/>.
        /// </summary>
        internal IList<ImageFrame> ImageFrames => this.m_ImageFrames;

        /// <summary>
        /// Number of users of the set; kept by the <see cref="ImageSetManager"/> under its lock.
        /// </summary>
        internal int UserCount { get; set; }
        #endregion Properties

        #region Internal Methods
        /// <summary>
        /// Marks the samples as read and computes the look-up table from the lowest to the highest
        /// sample of all frames.
        /// </summary>
        internal void SetFramesConverted()
        {
            int minValue = int.MaxValue;
            int maxValue = int.MinValue;
            foreach (ImageFrame frame in this.m_ImageFrames)
            {
                ushort[] rawData = frame.RawData;
                if (rawData == null)
                {
                    continue;
                }
                foreach (ushort sample in rawData)
                {
                    minValue = Math.Min(minValue, sample);
                    maxValue = Math.Max(maxValue, sample);
                }
            }
            if (minValue > maxValue)
            {
                minValue = maxValue = 0;
            }
            this.m_CalculatedLut = new LinearLookUpTable(minValue, maxValue);
            this.m_FramesConverted = true;
        }

        /// <summary>
        /// Drops the samples of every frame.
        /// </summary>
        internal void DropSamples()
        {
            this.m_FramesConverted = false;
            foreach (ImageFrame frame in this.m_ImageFrames)
            {
                frame.SetRawData(null);
            }
        }

        /// <summary>
        /// Raises <see cref="ChangedEvent"/>.
        /// </summary>
        internal void RaiseChangedEvent()
        {
            this.ChangedEvent?.Invoke(this, EventArgs.Empty);
        }
        #endregion Internal Methods
    }
}
