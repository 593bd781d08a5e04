using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// Holds the image sets of the process, counts their users and (re)reads their samples. It is
    /// safe to call from any thread.
    /// </summary>
    public sealed class ImageSetManager
    {
        #region Fields
        private static readonly ImageSetManager m_Instance = new ImageSetManager();

        private readonly object m_Lock = new object();
        private readonly Dictionary<Guid, PgmImageSet> m_ImageSets = new Dictionary<Guid, PgmImageSet>();
        private readonly HashSet<Guid> m_AbortRequests = new HashSet<Guid>();
        private int m_LoadingCount;
        #endregion Fields

        #region Constructors
        private ImageSetManager()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The one manager of the process.
        /// </summary>
        public static ImageSetManager Instance => m_Instance;

        /// <summary>
        /// True while any <see cref="UpdateImageSetFrames"/> runs.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                lock (this.m_Lock)
                {
                    return this.m_LoadingCount > 0;
                }
            }
        }
        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Reads an image set from a binary PGM file, or from a folder of them (each *.pgm file, in
        /// ordinal name order, is one slice; the images in a file are its phases), registers it
        /// under a new id and returns that id. The samples are read right away.
        /// </summary>
        /// <exception cref="InvalidDataException">A file is not a binary PGM file, is cut short, or
        /// differs from the first in size or number of images; the message names it.</exception>
        public Guid LoadImageSet(string path)
        {
            string fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
            List<string> filePaths;
            if (Directory.Exists(fullPath))
            {
                var options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };
                filePaths = Directory.GetFiles(fullPath, "*.pgm", options).OrderBy(p => p, StringComparer.Ordinal).ToList();
                if (filePaths.Count == 0)
                {
                    throw new InvalidDataException($"'{fullPath}' holds no PGM files.");
                }
            }
            else
            {
                filePaths = new List<string> { fullPath };
            }

            GeneralImageInfo generalImageInfo = null;
            int timeFramesCount = 0;
            var frames = new List<ImageFrame>();
            foreach (string filePath in filePaths)
            {
                List<ushort[]> images = PgmReader.Read(filePath, out int width, out int height);
                if (generalImageInfo == null)
                {
                    generalImageInfo = new GeneralImageInfo(width, height);
                    timeFramesCount = images.Count;
                }
                CheckAlike(filePath, generalImageInfo, timeFramesCount, width, height, images.Count);
                foreach (ushort[] samples in images)
                {
                    frames.Add(new ImageFrame(generalImageInfo, samples));
                }
            }

            string examinationId = Path.GetDirectoryName(fullPath) ?? fullPath;
            var imageSet = new PgmImageSet(Guid.NewGuid(), examinationId, filePaths, timeFramesCount, generalImageInfo, frames);
            imageSet.SetFramesConverted();
            lock (this.m_Lock)
            {
                this.m_ImageSets.Add(imageSet.ImageSetID, imageSet);
            }
            return imageSet.ImageSetID;
        }

        /// <summary>
        /// Returns the set registered under <paramref name="id"/>, or null. With
        /// <paramref name="addUser"/> the caller becomes one more user of the set.
        /// </summary>
        public IImageSet GetImageSet(Guid id, bool addUser)
        {
            lock (this.m_Lock)
            {
                if (!this.m_ImageSets.TryGetValue(id, out PgmImageSet imageSet))
                {
                    return null;
                }
                if (addUser)
                {
                    imageSet.UserCount++;
                }
                return imageSet;
            }
        }

        /// <summary>
        /// A user is done with the set. With <paramref name="forceRemove"/> the set leaves the
        /// manager; otherwise, when no user is left, its frames drop their samples.
        /// </summary>
        public void ReleaseImageSet(Guid id, bool forceRemove)
        {
            lock (this.m_Lock)
            {
                if (!this.m_ImageSets.TryGetValue(id, out PgmImageSet imageSet))
                {
                    return;
                }
                if (imageSet.UserCount > 0)
                {
                    imageSet.UserCount--;
                }
                if (forceRemove)
                {
                    this.m_ImageSets.Remove(id);
                }
                else if (imageSet.UserCount == 0)
                {
                    imageSet.DropSamples();
                }
            }
        }

        /// <summary>
        /// Re-reads the samples of every frame of the set from its files, with the set's and the
        /// manager's IsLoading true meanwhile; then computes the look-up table and raises the set's
        /// ChangedEvent. A request of <see cref="SetAbortLoading"/> for the set stops it before its
        /// next frame.
        /// </summary>
        /// <exception cref="InvalidDataException">A file can no longer be read as the set's slice;
        /// the message names it.</exception>
        public void UpdateImageSetFrames(Guid id)
        {
            PgmImageSet imageSet;
            lock (this.m_Lock)
            {
                if (!this.m_ImageSets.TryGetValue(id, out imageSet))
                {
                    return;
                }
                this.m_AbortRequests.Remove(id);
                this.m_LoadingCount++;
                imageSet.IsLoading = true;
            }
            try
            {
                for (int slice = 0; slice < imageSet.SpaceFramesCount; slice++)
                {
                    string filePath = imageSet.FilePaths[slice];
                    List<ushort[]> images = PgmReader.Read(filePath, out int width, out int height);
                    CheckAlike(filePath, imageSet.GeneralImageInfo, imageSet.TimeFramesCount, width, height, images.Count);
                    for (int phase = 0; phase < images.Count; phase++)
                    {
                        if (this.TakeAbortRequest(id))
                        {
                            return;
                        }
                        imageSet.ImageFrames[slice * imageSet.TimeFramesCount + phase].SetRawData(images[phase]);
                    }
                }
                imageSet.SetFramesConverted();
            }
            finally
            {
                imageSet.IsLoading = false;
                lock (this.m_Lock)
                {
                    this.m_LoadingCount--;
                }
            }
            imageSet.RaiseChangedEvent();
        }

        /// <summary>
        /// Asks the running <see cref="UpdateImageSetFrames"/> of the given sets to stop.
        /// </summary>
        public void SetAbortLoading(List<Guid> ids)
        {
            lock (this.m_Lock)
            {
                this.m_AbortRequests.UnionWith(ids);
            }
        }

        /// <summary>
        /// Returns the set's own frame at the flat (space-major) index, or null for an unknown set.
        /// </summary>
        public IImageFrame GetFrameForImageSet(Guid id, int frameIndex)
        {
            IImageSet imageSet = this.GetImageSet(id, false);
            return imageSet?.Frames[frameIndex];
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Takes back an abort request for the set; true if there was one.
        /// </summary>
        private bool TakeAbortRequest(Guid id)
        {
            lock (this.m_Lock)
            {
                return this.m_AbortRequests.Remove(id);
            }
        }

        /// <summary>
        /// Throws unless a file's images are alike in size and number to the set's.
        /// </summary>
        private static void CheckAlike(string filePath, GeneralImageInfo generalImageInfo, int timeFramesCount,
                                       int width, int height, int imageCount)
        {
            if (width != generalImageInfo.ImageWidth || height != generalImageInfo.ImageHeight || imageCount != timeFramesCount)
            {
                throw new InvalidDataException(
                    $"'{filePath}' holds {imageCount} images of {width}x{height}; the set has {timeFramesCount} of " +
                    $"{generalImageInfo.ImageWidth}x{generalImageInfo.ImageHeight}.");
            }
        }
        #endregion Private Methods
    }
}
