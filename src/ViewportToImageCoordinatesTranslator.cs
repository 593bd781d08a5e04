/*
 * Converts between viewport coordinates and image pixel coordinates, given where the image is
 * drawn, its displayed size and its original pixel size. Each axis scales by displayed size over
 * original size, and the 0.5 shift puts pixel centres on whole numbers. Zero sizes return the
 * origin or a ratio of 0 instead of dividing by zero.
 */
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    internal static class ViewportToImageCoordinatesTranslator
    {
        internal static PointF TranslatePointFromParent(Point pointToTranslate, Point imagePosition, Size imageSize, Size originalImageSize)
        {
            if (imageSize.Width == 0 || imageSize.Height == 0)
                return PointF.Empty;

            // The 0.5 shift maps pixel centres to whole coordinates. For example, with a 100-wide
            // image drawn 200 wide at X 0, viewport X 1 gives 1 / 200 * 100 - 0.5 = 0.
            double imageCoordX = (pointToTranslate.X - imagePosition.X) / imageSize.Width * originalImageSize.Width - 0.5;
            double imageCoordY = (pointToTranslate.Y - imagePosition.Y) / imageSize.Height * originalImageSize.Height - 0.5;

            return new PointF((float)imageCoordX, (float)imageCoordY);
        }

        /// <summary>
        /// The result is clamped to [0, original width] and [0, original height]; the upper bounds
        /// are the sizes themselves.
        /// </summary>
        internal static PointF TranslateBoundedPointFromParent(Point pointToTranslate, Point imagePosition, Size imageSize, Size originalImageSize)
        {
            var pointF = TranslatePointFromParent(pointToTranslate, imagePosition, imageSize, originalImageSize);
            if (pointF.X > originalImageSize.Width)
                pointF.X = (float)originalImageSize.Width;

            if (pointF.X < 0)
                pointF.X = 0;

            if (pointF.Y > originalImageSize.Height)
                pointF.Y = (float)originalImageSize.Height;

            if (pointF.Y < 0)
                pointF.Y = 0;

            return pointF;
        }

        /// <summary>
        /// Inverse of TranslatePointFromParent: with a 100-wide image drawn 200 wide at X 0, pixel
        /// 0 gives (0 + 0.5) / 100 * 200 = 1.
        /// </summary>
        internal static Point TranslatePointToParent(PointF pointToTranslate, Point imagePosition, Size imageSize, Size originalImageSize)
        {
            if (originalImageSize.Width == 0 || originalImageSize.Height == 0)
                return new Point();

            double viewportPointX = (pointToTranslate.X + 0.5f) / originalImageSize.Width * imageSize.Width + imagePosition.X;
            double viewportPointY = (pointToTranslate.Y + 0.5f) / originalImageSize.Height * imageSize.Height + imagePosition.Y;

            return new Point(viewportPointX, viewportPointY);
        }

        /// <summary>
        /// Uses only the horizontal ratio, which matches the vertical one only when the aspect
        /// ratio is kept.
        /// </summary>
        internal static double GetScaleRatio(Size imageSize, Size originalImageSize)
        {
            return GetXScaleRatio(imageSize, originalImageSize);
        }

        /// <summary>
        /// For example, an image 100 pixels wide shown 250 wide gives 2.5.
        /// </summary>
        internal static double GetXScaleRatio(Size imageSize, Size originalImageSize)
        {
            if (originalImageSize.Width == 0)
                return 0;

            return imageSize.Width / originalImageSize.Width;
        }

        internal static double GetYScaleRatio(Size imageSize, Size originalImageSize)
        {
            if (originalImageSize.Height == 0)
                return 0;

            return imageSize.Height / originalImageSize.Height;
        }
    }
}
