using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ZalnoVex.AnalysisApplication.UISnapshotTools
{
    /// <summary>
    /// A canvas that takes a picture of itself when its <see cref="SnapshotMode"/> asks for one, and
    /// hands it to the <see cref="SnapshotViewModel"/> of its DataContext.
    /// </summary>
    public abstract class SnapshotControl : Canvas
    {
        #region Dependency Properties
        /// <summary>
        /// The snapshot asked for; two-way by default, so that setting it back to None reaches the
        /// view model.
        /// </summary>
        public static readonly DependencyProperty SnapshotModeProperty = DependencyProperty.Register(
            "SnapshotMode", typeof(SnapshotMode), typeof(SnapshotControl),
            new FrameworkPropertyMetadata(SnapshotMode.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((SnapshotControl)o).SnapshotModeChangedEventHandler(e)));
        #endregion Dependency Properties

        #region Properties
        /// <summary>
        /// Gets or sets the snapshot asked for.
        /// </summary>
        public SnapshotMode SnapshotMode
        {
            get => (SnapshotMode)GetValue(SnapshotModeProperty);
            set => SetValue(SnapshotModeProperty, value);
        }

        /// <summary>
        /// The part of the control that the snapshot keeps; <see cref="Rect.Empty"/> keeps all of it.
        /// </summary>
        public Rect CropRectangle { get; set; } = Rect.Empty;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Called before the picture is taken, to hide what it must not show.
        /// </summary>
        protected abstract void PrepareForSnapshot();

        /// <summary>
        /// Called after the picture is taken, to show again what <see cref="PrepareForSnapshot"/> hid.
        /// </summary>
        protected abstract void AfterSnapshot();

        /// <summary>
        /// A request, i.e. a change away from None, is served once the binding that brought it has
        /// finished, so that setting the mode back to None travels back through it.
        /// </summary>
        private void SnapshotModeChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            if ((SnapshotMode)eventArgs.NewValue == SnapshotMode.None)
                return;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(this.TakeSnapshot));
        }

        /// <summary>
        /// Renders the control, crops it to <see cref="CropRectangle"/>, hands the picture to the
        /// DataContext's <see cref="SnapshotViewModel"/> and sets the mode back to None.
        /// </summary>
        private void TakeSnapshot()
        {
            if (this.SnapshotMode == SnapshotMode.None)
                return;
            try
            {
                this.PrepareForSnapshot();
                BitmapSource picture = this.Render();
                this.AfterSnapshot();
                if (picture != null)
                    (this.DataContext as SnapshotViewModel)?.HandleSnapshot(picture);
            }
            finally
            {
                this.SetCurrentValue(SnapshotModeProperty, SnapshotMode.None);
            }
        }

        /// <summary>
        /// The cropped part of the control as a picture; null when nothing of it is left.
        /// </summary>
        private BitmapSource Render()
        {
            Rect bounds = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            if (!this.CropRectangle.IsEmpty)
                bounds.Intersect(this.CropRectangle);
            if (bounds.IsEmpty || (int)bounds.Width <= 0 || (int)bounds.Height <= 0)
                return null;

            // Drawn through a brush whose view box is in the control's own coordinates, so that
            // where the control sits in its parent does not shift the picture.
            DrawingVisual drawing = new DrawingVisual();
            using (DrawingContext context = drawing.RenderOpen())
            {
                VisualBrush brush = new VisualBrush(this) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = bounds, Stretch = Stretch.Fill };
                context.DrawRectangle(brush, null, new Rect(0, 0, (int)bounds.Width, (int)bounds.Height));
            }

            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawing);
            bitmap.Freeze();
            return bitmap;
        }
        #endregion Methods
    }
}
