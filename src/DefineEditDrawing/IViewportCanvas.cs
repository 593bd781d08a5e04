using ZalnoVex.AnalysisApplication.ImageSet;

namespace ZalnoVex.AnalysisApplication.DefineEditDrawing
{
    /// <summary>
    /// A viewport canvas that shows the frames of an image set.
    /// </summary>
    public interface IViewportCanvas : IViewportCanvasBase
    {
        /// <summary>
        /// The rendered width of the canvas.
        /// </summary>
        double ActualWidth { get; }

        /// <summary>
        /// The rendered height of the canvas.
        /// </summary>
        double ActualHeight { get; }

        /// <summary>
        /// The drawing layer with key and cursor handling.
        /// </summary>
        ICanvasDrawingLayer GetDrawingLayer();

        /// <summary>
        /// A frame of the image set shown; -1 for the current one.
        /// </summary>
        IImageFrame GetFrame(bool loadOriginalXAFrame, int frameNumber = -1);

        /// <summary>
        /// Screen units per image pixel, horizontally.
        /// </summary>
        double GetXScaleRatio();

        /// <summary>
        /// Screen units per image pixel, vertically.
        /// </summary>
        double GetYScaleRatio();
    }
}
