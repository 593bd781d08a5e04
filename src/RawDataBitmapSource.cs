/*
 * Turns a frame of 16-bit raw pixels into a grey Bgr32 bitmap through a look-up table. It writes
 * into an anonymous memory-mapped section that an InteropBitmap reads directly, so writes show in
 * the bitmap after Invalidate. SetImageFrame is the entry point: it skips a repeated frame and LUT
 * pair, reallocates the section when the frame size changes, zeroes the pixels for a missing
 * image, and otherwise runs Update. BitmapSource hands out frozen copies, and Dispose releases the
 * pointer, the view and the mapping in that order.
 */
using ZalnoVex.AnalysisApplication.ImageSet;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.MemoryMappedFiles;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    public class RawDataBitmapSource : IFrameBitmapSource, IDisposable
    {
        #region Constructors

        /// <summary>
        /// m_Frame is still null at this point, so the first SetImageFrame call always allocates.
        /// </summary>
        public RawDataBitmapSource(IImageFrame frame, IProcessingResult lut)
        {
            SetImageFrame(frame, lut);
        }

        /// <summary>
        /// Dispose(false) frees nothing, so a finalized instance leaves the mapping to its own
        /// handle finalizers.
        /// </summary>
        ~RawDataBitmapSource()
        {
            Dispose(false);
        }
        #endregion

        #region Methods

        public void SetImageFrame(IImageFrame frame, IProcessingResult lut)
        {
            // The same frame instance with the same LUT is not reprocessed.
            if (m_Frame == frame && m_Lut == lut)
            {
                return;
            }

            // A first call, or a change in width or height, needs a new section because stride and
            // buffer size depend on both.
            if (m_Frame == null || frame.GeneralImageInfo.ImageWidth != m_Frame.GeneralImageInfo.ImageWidth || frame.GeneralImageInfo.ImageHeight != m_Frame.GeneralImageInfo.ImageHeight)
            {
                // new size frame. Re-allocate memory section
                Allocate(frame);
            }

            m_Frame = frame;
            m_Lut = lut;
            // Stored for the pixel loops in ClearBitmap and Update, which write one uint per
            // pixel.
            m_NofPixels = frame.GeneralImageInfo.ImageWidth * frame.GeneralImageInfo.ImageHeight;
            // A missing image leaves a black bitmap and does not touch the LUT.
            if (frame.IsImageMissing)
            {
                ClearBitmap();
                return;
            }

            Update();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties
        public BitmapSource BitmapSource
        {
            get
            {
                // Each get makes a new frozen copy, which can cross threads; later writes to the
                // section do not show in a copy already returned.
                if (m_BitmapSource != null)
                {
                    m_BitmapSource.Invalidate();
                    return (BitmapSource)m_BitmapSource.GetAsFrozen();
                }
                return null;
            }
        }

        #endregion

        #region Helper Methods
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The InteropBitmap (m_BitmapSource) released in dispose.")]
        unsafe private void Allocate(IImageFrame frame)
        {
            CleanUp();
            int width = frame.GeneralImageInfo.ImageWidth;
            int height = frame.GeneralImageInfo.ImageHeight;

            // Bgr32 uses 4 bytes per pixel, so 512 x 512 gives 1,048,576 bytes and a stride of
            // 2048; checked throws OverflowException instead of wrapping.
            long bufferSize = checked((long)width * height * 4);
            int stride = checked(width * 4);

            // A null map name creates an anonymous mapping backed by the paging file.
            m_MemoryMappedBuffer = MemoryMappedFile.CreateNew(null, bufferSize);
            m_SectionView = m_MemoryMappedBuffer.CreateViewAccessor();
            byte* ptr = null;
            // AcquirePointer must be balanced by the ReleasePointer in CleanUp before the handle
            // is closed.
            m_SectionView.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            m_Bgr32 = (uint*)ptr;
            // Offset 0 and the same stride make the bitmap read exactly the bytes written through
            // m_Bgr32.
            m_BitmapSource = (InteropBitmap)System.Windows.Interop.Imaging.CreateBitmapSourceFromMemorySection(
                m_MemoryMappedBuffer.SafeMemoryMappedFileHandle.DangerousGetHandle(), width, height, PixelFormats.Bgr32, stride, 0);
        }

        unsafe private void ClearBitmap()
        {
            uint* ptr = m_Bgr32;
            // Writes zero to each pixel, which gives black.
            for (long i = 0; i < m_NofPixels; i++)
                *ptr++ = 0x00;
            m_BitmapSource.Invalidate();
        }

        private void CleanUp()
        {
            // The pointer is released first, then the view handle is closed and the view disposed,
            // and only after that the mapping itself.
            if (m_SectionView != null)
            {
                m_SectionView.SafeMemoryMappedViewHandle.ReleasePointer();
                m_SectionView.SafeMemoryMappedViewHandle.Close();
                m_SectionView.Dispose();
                m_SectionView = null;
            }
            if (m_MemoryMappedBuffer != null)
            {
                m_MemoryMappedBuffer.Dispose();
                m_MemoryMappedBuffer = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                CleanUp();
                m_BitmapSource = null;
                m_Lut = null;
                m_Frame = null;
            }
        }

        unsafe private void Update()
        {
            // Without a LUT, or with an empty one, the bitmap keeps its previous pixels.
            if ( m_Lut == null)
            {
                return;
            }

            int[] lookUpTable = m_Lut.LookUpTable;
            if (lookUpTable == null || lookUpTable.Length == 0)
            {
                return;
            }
            long lastLutIndex = lookUpTable.Length - 1;

            ushort* pRawPixels = m_Frame.LockRawData();
            uint* pBgr32 = m_Bgr32;
            int pixelValue = 0;
            fixed (int* pLut = lookUpTable)
            {
                for (long i = 0; i < m_NofPixels; i++)
                {
                    long lutIndex;
                    // A positive PixelRepresentation reads raw values as signed: raw 0xFFFF
                    // becomes -1, and with MinValue -1024 the index is -1 + 1024 = 1023; unsigned
                    // raw 100 with MinValue 0 gives 100.
                    if (m_Lut.PixelRepresentation > 0)
                        lutIndex = (short)pRawPixels[i] - (short)m_Lut.MinValue;
                    else
                        lutIndex = (long)pRawPixels[i] - m_Lut.MinValue;

                    // Indices are clamped to [0, last LUT index], so out-of-range pixels take the
                    // end values of the table.
                    if (lutIndex < 0)
                        lutIndex = 0;
                    else if (lutIndex > lastLutIndex)
                        lutIndex = lastLutIndex;

                    pixelValue = pLut[lutIndex];

                    *pBgr32++ = (uint)(pixelValue | (pixelValue << 8) | (pixelValue << 16));
                }
            }
            // Pairs with LockRawData above.
            m_Frame.UnlockRawData();
            m_BitmapSource.Invalidate();
        }

        #endregion

        #region Fields
        /// <summary>
        /// Points into the mapped view and is valid only between Allocate and CleanUp.
        /// </summary>
        unsafe private uint* m_Bgr32;
        private MemoryMappedFile m_MemoryMappedBuffer;
        private MemoryMappedViewAccessor m_SectionView;
        private InteropBitmap m_BitmapSource;

        private IProcessingResult m_Lut;
        private IImageFrame m_Frame;
        private long m_NofPixels;

        #endregion
    }
}
