using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ZalnoVex.AnalysisApplication.MVVM;

namespace ZalnoVex.AnalysisApplication.UISnapshotTools
{
    /// <summary>
    /// Base of the view models whose view is a <see cref="SnapshotControl"/>: it asks for a snapshot
    /// through <see cref="SnapshotMode"/>, and gets the picture back through
    /// <see cref="HandleSnapshot"/>, which hands it on and saves it as the mode says.
    /// </summary>
    public class SnapshotViewModel : ObservableObject
    {
        #region Constants
        private const string SNAPSHOT_FOLDER_NAME = "Snapshots";
        private const string SNAPSHOT_FILE_FILTER = "PNG image (*.png)|*.png";
        private const string PNG_SOFTWARE_QUERY = "/Text/Software";
        #endregion Constants

        #region Fields
        private SnapshotMode m_SnapshotMode;
        #endregion Fields

        #region Events
        /// <summary>
        /// Raised with each snapshot while <see cref="SnapshotMode"/> still holds the request.
        /// </summary>
        public event EventHandler<SnapshotTakenEventArgs> SnapshotTakenEvent;
        #endregion Events

        #region Properties
        /// <summary>
        /// The image set the view shows.
        /// </summary>
        public Guid ImageSetId { get; set; }

        /// <summary>
        /// The image set the view model works on.
        /// </summary>
        public Guid ImageSetInUse { get; set; }

        /// <summary>
        /// The snapshot asked for; the view sets it back to None once the picture is taken.
        /// </summary>
        public SnapshotMode SnapshotMode
        {
            get
            {
                return this.m_SnapshotMode;
            }
            set
            {
                this.m_SnapshotMode = value;
                this.RaisePropertyChanged(nameof(SnapshotMode));
            }
        }

        /// <summary>
        /// The largest width of a snapshot; larger pictures are scaled down to fit.
        /// </summary>
        public double SnapshotWidth { get; set; }

        /// <summary>
        /// The largest height of a snapshot; larger pictures are scaled down to fit.
        /// </summary>
        public double SnapshotHeight { get; set; }

        /// <summary>
        /// The start of a saved snapshot's file name.
        /// </summary>
        public string SnapshotPrefixName { get; set; }

        /// <summary>
        /// The maker of the application, written into saved snapshots.
        /// </summary>
        public string ManufacturerName { get; set; }

        /// <summary>
        /// The version of the application, written into saved snapshots.
        /// </summary>
        public string ManufacturerVersion { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Removes every handler of <see cref="SnapshotTakenEvent"/>.
        /// </summary>
        public virtual void ClearAllEventHandlers()
        {
            this.SnapshotTakenEvent = null;
        }

        /// <summary>
        /// Takes the picture of the view: scales it to fit <see cref="SnapshotWidth"/> by
        /// <see cref="SnapshotHeight"/>, raises <see cref="SnapshotTakenEvent"/>, then saves it when
        /// the mode asks for a file.
        /// </summary>
        /// <param name="picture">The picture the view rendered.</param>
        public void HandleSnapshot(BitmapSource picture)
        {
            BitmapSource scaled = this.ScaleToSnapshotSize(picture);
            this.SnapshotTakenEvent?.Invoke(this, new SnapshotTakenEventArgs(new Snapshot(scaled, this.ImageSetId)));

            string fileName = this.SnapshotPrefixName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
            switch (this.SnapshotMode)
            {
                case SnapshotMode.SaveSnapshotToFileDefaultLocation:
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), SNAPSHOT_FOLDER_NAME);
                    Directory.CreateDirectory(folder);
                    this.SavePng(scaled, Path.Combine(folder, fileName));
                    break;
                case SnapshotMode.SaveSnapshotAsDialog:
                    SaveFileDialog dialog = new SaveFileDialog { FileName = fileName, Filter = SNAPSHOT_FILE_FILTER, DefaultExt = ".png" };
                    if (dialog.ShowDialog() == true)
                        this.SavePng(scaled, dialog.FileName);
                    break;
            }
        }

        /// <summary>
        /// The picture scaled down, keeping its aspect, to fit the snapshot size; a picture that
        /// fits, or a size that is not set, leaves it as it is.
        /// </summary>
        private BitmapSource ScaleToSnapshotSize(BitmapSource picture)
        {
            double scale = Math.Min(this.SnapshotWidth / picture.PixelWidth, this.SnapshotHeight / picture.PixelHeight);
            if (!(scale > 0) || scale >= 1)
                return picture;
            TransformedBitmap scaled = new TransformedBitmap(picture, new ScaleTransform(scale, scale));
            scaled.Freeze();
            return scaled;
        }

        /// <summary>
        /// Writes the picture as a PNG file whose Software text names the application's maker and
        /// version.
        /// </summary>
        private void SavePng(BitmapSource picture, string path)
        {
            BitmapMetadata metadata = new BitmapMetadata("png");
            metadata.SetQuery(PNG_SOFTWARE_QUERY, this.ManufacturerName + " " + this.ManufacturerVersion);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(picture, null, metadata, null));
            using (FileStream stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
        #endregion Methods
    }
}
