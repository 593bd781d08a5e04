using System.Collections.Generic;
using System.Windows;
using PointF = System.Drawing.PointF;

namespace ZalnoVex.AnalysisApplication.DefineEditDrawing
{
    /// <summary>
    /// What a drawing layer needs of the canvas that shows an image: where the image is drawn, and
    /// how to translate between viewport and image coordinates.
    /// </summary>
    public interface IViewportCanvasBase
    {
        /// <summary>
        /// Screen position of the drawn image's top-left corner.
        /// </summary>
        Point ImageAnchorPosition { get; }

        /// <summary>
        /// Width of the image in its own pixels.
        /// </summary>
        double ImageWidth { get; }

        /// <summary>
        /// Height of the image in its own pixels.
        /// </summary>
        double ImageHeight { get; }

        /// <summary>
        /// Width of the image as drawn on screen.
        /// </summary>
        double ViewportImageWidth { get; }

        /// <summary>
        /// Height of the image as drawn on screen.
        /// </summary>
        double ViewportImageHeight { get; }

        /// <summary>
        /// A length on screen in image units.
        /// </summary>
        double GetScaledDiameter(double diameter);

        PointF TranslatePointToImage(Point inputPoint);

        PointF TranslateBoundedPointToImage(Point inputPoint);

        Point TranslatePointFromImage(PointF inputPoint);

        List<PointF> TranslatePointsToImage(List<Point> inputPoints);

        List<PointF> TranslateBoundedPointsToImage(List<Point> inputPoints);

        List<Point> TranslatePointsFromImage(IReadOnlyList<PointF> inputPoints);

        /// <summary>
        /// The layer on which drawings are made, created on first request.
        /// </summary>
        ICanvasDrawingLayerBase GetDrawingLayerBase();

        /// <summary>
        /// Detaches the canvas's events.
        /// </summary>
        void DetachEvents();
    }
}
