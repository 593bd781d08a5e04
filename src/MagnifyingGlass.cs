using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// A round glass that shows the <see cref="ViewBox"/> region of the element it magnifies,
    /// stretched over its own size.
    /// </summary>
    public class MagnifyingGlass : Border
    {
        #region Fields
        /// <summary>
        /// Paints the region of the magnified element.
        /// </summary>
        private readonly VisualBrush m_Brush;
        #endregion

        #region Dependency Properties
        /// <summary>
        /// The region shown, in the magnified element's coordinates.
        /// </summary>
        public static readonly DependencyProperty ViewBoxProperty = DependencyProperty.Register(
            "ViewBox", typeof(Rect), typeof(MagnifyingGlass),
            new PropertyMetadata(new Rect(), (o, e) => ((MagnifyingGlass)o).m_Brush.Viewbox = (Rect)e.NewValue));
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MagnifyingGlass"/> class.
        /// </summary>
        public MagnifyingGlass()
        {
            this.m_Brush = new VisualBrush
            {
                ViewboxUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.Fill
            };
            this.Background = this.m_Brush;
            this.BorderThickness = new Thickness(2);
            this.CornerRadius = new CornerRadius(1000);
            // The glass never takes the mouse from the element under it.
            this.IsHitTestVisible = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the width of the glass away from the element's edges.
        /// </summary>
        public double DefaultWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the glass away from the element's edges.
        /// </summary>
        public double DefaultHeight { get; set; }

        /// <summary>
        /// Gets or sets the size of the region shown relative to the glass; 0.5 shows a region
        /// half the glass's size, i.e. magnifies twice.
        /// </summary>
        public double ZoomFactor { get; set; }

        /// <summary>
        /// Gets or sets the region shown, in the magnified element's coordinates.
        /// </summary>
        public Rect ViewBox
        {
            get => (Rect)GetValue(ViewBoxProperty);
            set => SetValue(ViewBoxProperty, value);
        }

        /// <summary>
        /// Gets or sets the element the glass magnifies.
        /// </summary>
        public UIElement MagnifiedElement
        {
            get => (UIElement)this.m_Brush.Visual;
            set => this.m_Brush.Visual = value;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sizes the region shown to the glass's size times <see cref="ZoomFactor"/>, keeping its
        /// position.
        /// </summary>
        public void ResolveViewBox()
        {
            this.ViewBox = new Rect(this.ViewBox.Location, new Size(this.Width * this.ZoomFactor, this.Height * this.ZoomFactor));
        }
        #endregion
    }
}
