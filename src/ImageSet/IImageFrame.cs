namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// One frame of an image set: its 16-bit samples, row-major, width * height of them.
    /// </summary>
    public unsafe interface IImageFrame
    {
        /// <summary>
        /// Size of the frame.
        /// </summary>
        GeneralImageInfo GeneralImageInfo { get; }

        /// <summary>
        /// True when the file holds no image for this frame.
        /// </summary>
        bool IsImageMissing { get; }

        /// <summary>
        /// True while the frame's samples are in memory.
        /// </summary>
        bool IsRawDataAvailable { get; }

        /// <summary>
        /// Pins the frame's samples and returns a pointer to the first one; every call is matched by
        /// a call to <see cref="UnlockRawData"/>.
        /// </summary>
        ushort* LockRawData();

        /// <summary>
        /// Unpins the samples pinned by <see cref="LockRawData"/>.
        /// </summary>
        void UnlockRawData();
    }
}
