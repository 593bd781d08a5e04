using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalnoVex.AnalysisApplication.Utilities
{
    /// <summary>
    /// Images the views use.
    /// </summary>
    public static class ImageUtils
    {
        #region Properties
        /// <summary>
        /// A new frozen black image of one pixel; a viewport canvas treats an image no wider than
        /// 4 px as empty.
        /// </summary>
        public static BitmapImage BlankBitmapImage
        {
            get
            {
                BitmapSource pixel = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgr32, null, new byte[4], 4);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(pixel));
                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    stream.Position = 0;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
        }
        #endregion Properties
    }
}
