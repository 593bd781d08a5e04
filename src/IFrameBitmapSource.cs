using System;
using System.Windows.Media.Imaging;

using ZalnoVex.AnalysisApplication.ImageSet;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// An interface for a "BitmapSource". Classes that share this interface are responsible for converting an image frame into a format that can be seen by WPF to show images.
    /// They are also responsible for caching the output of the conversion process to prevent them being called unnecessarily.
    /// </summary>
    /// <remarks>
    /// The classes that implement this interface are specific to conversions for each type of bitmap image that can potentially be handled by the application. 
    /// </remarks>
    public interface IFrameBitmapSource : IDisposable
    {
        /// <summary>
        /// Sets the frame to be displayed.
        /// </summary>
        /// <param name="frame">The image frame that is to be displayed</param>
        /// <param name="lut">The LUT that should be applied when the image is displayed.</param>
        /// <remarks>
        /// A class that implements this interface should store the image and the LUT in internal variables, and also check if the requested display won't entail a change in the output of the conversion process. If not, the class can save the cost of computing the conversion again - i.e. the BitmapSource can remain the same.
        /// </remarks>
        void SetImageFrame(IImageFrame frame, IProcessingResult lut);

        /// <summary>
        /// Gets the BitmapSource corresponding to the conversion of the image frame to a format compatible with WPF.
        /// </summary>
        BitmapSource BitmapSource { get; }
    }
}
