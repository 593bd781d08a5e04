using System;
using System.Runtime.InteropServices;

namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// A frame whose 16-bit samples are held in memory as a managed array.
    /// </summary>
    public unsafe class ImageFrame : IImageFrame
    {
        #region Fields
        private readonly object m_Lock = new object();
        private ushort[] m_RawData;
        private GCHandle m_Handle;
        private int m_LockCount;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Creates a frame of the given size holding the given samples (row-major).
        /// </summary>
        public ImageFrame(GeneralImageInfo generalImageInfo, ushort[] rawData)
        {
            this.GeneralImageInfo = generalImageInfo;
            this.m_RawData = rawData;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Size of the frame.
        /// </summary>
        public GeneralImageInfo GeneralImageInfo { get; private set; }

        /// <summary>
        /// True while the frame holds no samples: they were dropped, or a stopped load left them
        /// unread.
        /// </summary>
        public bool IsImageMissing => !this.IsRawDataAvailable;

        /// <summary>
        /// True while the frame's samples are in memory.
        /// </summary>
        public bool IsRawDataAvailable
        {
            get
            {
                lock (this.m_Lock)
                {
                    return this.m_RawData != null;
                }
            }
        }

        /// <summary>
        /// The samples, or null once they are dropped.
        /// </summary>
        internal ushort[] RawData
        {
            get
            {
                lock (this.m_Lock)
                {
                    return this.m_RawData;
                }
            }
        }
        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Pins the frame's samples and returns a pointer to the first one.
        /// </summary>
        /// <exception cref="InvalidOperationException">The frame holds no samples.</exception>
        public ushort* LockRawData()
        {
            lock (this.m_Lock)
            {
                if (this.m_LockCount == 0)
                {
                    if (this.m_RawData == null)
                    {
                        throw new InvalidOperationException("The frame holds no samples.");
                    }
                    this.m_Handle = GCHandle.Alloc(this.m_RawData, GCHandleType.Pinned);
                }
                // While the frame is locked, every lock returns the array pinned first, even if
                // the samples were replaced meanwhile.
                this.m_LockCount++;
                return (ushort*)this.m_Handle.AddrOfPinnedObject();
            }
        }

        /// <summary>
        /// Unpins the samples pinned by <see cref="LockRawData"/>.
        /// </summary>
        public void UnlockRawData()
        {
            lock (this.m_Lock)
            {
                if (this.m_LockCount == 0)
                {
                    return;
                }
                this.m_LockCount--;
                if (this.m_LockCount == 0)
                {
                    this.m_Handle.Free();
                }
            }
        }
        #endregion Public Methods

        #region Internal Methods
        /// <summary>
        /// Replaces the samples; null drops them.
        /// </summary>
        internal void SetRawData(ushort[] rawData)
        {
            lock (this.m_Lock)
            {
                this.m_RawData = rawData;
            }
        }
        #endregion Internal Methods
    }
}
