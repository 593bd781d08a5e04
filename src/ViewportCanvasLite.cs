/*
 * Hosts a background image inside a WPF canvas and lets it be zoomed, panned, offset and adjusted
 * for brightness and contrast, with an overlay canvas and an optional drawing layer that follow
 * the same transforms. The visual tree is built lazily once the control is loaded and has an
 * image; until then most methods return early or yield zero. Zoom and pan live in a shared
 * ScaleTransform and TranslateTransform and are mirrored into the two-way TransformationInfo
 * property as a zoom factor plus a pan factor relative to the displayed image size, so a bound
 * view model can both read and drive them. The coordinate methods convert between canvas points
 * and source-image pixels from the current anchor and displayed size.
 */
using ZalnoVex.AnalysisApplication.DefineEditDrawing;
using ZalnoVex.AnalysisApplication.Helpers;
using ZalnoVex.AnalysisApplication.MVVM;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using PointF = System.Drawing.PointF;
using Size = System.Windows.Size;

#pragma warning disable CA1063
namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// Canvas that clips to its bounds and owns one background grid plus, on request, one drawing
    /// layer; both are sized from this canvas's actual size through bindings.
    /// </summary>
    public class ViewportCanvasLite : Canvas, IViewportCanvasBase
    {
        #region Variables
        /// <summary>
        /// Defaults for the Brightness and Contrast properties; LoadControls compares the current
        /// values against them before pushing them into the effect.
        /// </summary>
        private const float DEFAULT_BRIGHTNESS = 50.0f;
        private const float DEFAULT_CONTRAST = 50.0f;

        /// <summary>
        /// The background grid sits below ordinary children at -1 and the drawing layer above at 1;
        /// the drawing-layer value is also used as the insertion offset after the grid.
        /// </summary>
        private const int BACKGROUND_IMAGE_GRID_ZINDEX = -1;
        private const int DRAWING_LAYER_ZINDEX = 1;

        /// <summary>
        /// Default value of the ImageZoomMode dependency property.
        /// </summary>
        private const BitmapScalingMode DEFAULT_IMAGE_ZOOM_MODE = BitmapScalingMode.LowQuality;

        #region Windows Controls
        // BackgroundImageGrid as parent
        private ScaleTransform m_ScaleTransform;
        /// <summary>
        /// The offset transform moves only the background image, while the translate transform is
        /// shared by the image and the overlay canvas so both pan together.
        /// </summary>
        private TranslateTransform m_OffsetTranslateTransform, m_TranslateTransform;

        // For contrast/brightness
        private ContrastBrightnessEffect m_ContrastBrightnessEffect;

        /// <summary>
        /// Three-column grid whose star columns on either side center the auto-sized image column;
        /// created once in AddBackgroundControls.
        /// </summary>
        private Grid m_BackgroundImageGrid;
        /// <summary>
        /// Sized to the displayed image and carrying the scale and pan transforms; a non-null value
        /// marks that the controls are built, and its ActualWidth and ActualHeight are the unscaled
        /// displayed size used by every coordinate and pan calculation.
        /// </summary>
        private Canvas m_OverlayCanvas;
        private Image m_BackgroundImage;
        /// <summary>
        /// Set at the start of AddBackgroundControls so later Loaded events or image changes do not
        /// build a second tree.
        /// </summary>
        private bool m_BackgroundControlsAdded;
        /// <summary>
        /// The outline rectangle draws above the image and the tinted rectangle below it; both take
        /// the overlay's size and transform.
        /// </summary>
        private Rectangle m_OverlayRectangle, m_BackgroundRectangle;
        /// <summary>
        /// Created lazily by GetDrawingLayerBase; every pan, zoom and resize path notifies it when
        /// it exists.
        /// </summary>
        private ICanvasDrawingLayerBase m_DrawingLayer;
        #endregion
        #endregion

        #region Dependency Properties/Events
        #region Background Image: ImageSource property to store the background image being used in the viewport
        /// <summary>
        /// The first change while loaded builds the controls; afterwards new sources reach the
        /// Image through its Source binding only.
        /// </summary>
        public static readonly DependencyProperty BackgroundImageProperty = DependencyProperty.Register(
            "BackgroundImage", typeof(ImageSource), typeof(ViewportCanvasLite),
            new PropertyMetadata(default(ImageSource),
            (o, e) => { ((ViewportCanvasLite)o).BackgroundImageChangedEventHandler(e); }));
        #endregion

        #region Brightness: float property indicating the background image brightness
        /// <summary>
        /// Forwarded to the effect only once the controls exist; a value set earlier is read when
        /// the effect is created.
        /// </summary>
        public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register(
            "Brightness", typeof(float), typeof(ViewportCanvasLite),
            new PropertyMetadata(DEFAULT_BRIGHTNESS,
            (o, e) => { ((ViewportCanvasLite)o).BrightnessChangedEventHandler(e); }));
        #endregion

        #region Contrast: float property indicating the background image contrast
        /// <summary>
        /// Same handling as Brightness: pushed to the effect only after the controls exist.
        /// </summary>
        public static readonly DependencyProperty ContrastProperty = DependencyProperty.Register(
            "Contrast", typeof(float), typeof(ViewportCanvasLite),
            new PropertyMetadata(DEFAULT_CONTRAST,
            (o, e) => { ((ViewportCanvasLite)o).ContrastChangedEventHandler(e); }));
        #endregion

        #region ImageZoomMode: BitmapScalingMode property indicating the image zoom method
        /// <summary>
        /// Applied as the bitmap scaling mode of the overlay canvas when it changes.
        /// </summary>
        public static readonly DependencyProperty ImageZoomModeProperty = DependencyProperty.Register(
            "ImageZoomMode", typeof(BitmapScalingMode), typeof(ViewportCanvasLite),
            new PropertyMetadata(DEFAULT_IMAGE_ZOOM_MODE,
            (o, e) => { ((ViewportCanvasLite)o).ImageRenderModeChangedEventHandler(e); }));
        #endregion

        #region OffsetX: double property indicating the x-axis offset of the viewport image
        /// <summary>
        /// Horizontal image offset in source-image units; UpdateOffsetTranslateTransform scales it
        /// to displayed pixels.
        /// </summary>
        public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register(
            "OffsetX", typeof(double), typeof(ViewportCanvasLite),
            new PropertyMetadata(default(double),
                (o, e) => { ((ViewportCanvasLite)o).OffsetPropertyChanged(e); }));
        #endregion

        #region OffsetY: double property indicating the y-axis offset of the viewport image
        /// <summary>
        /// Vertical counterpart of OffsetX, sharing the same change callback.
        /// </summary>
        public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register(
            "OffsetY", typeof(double), typeof(ViewportCanvasLite),
            new PropertyMetadata(default(double),
                (o, e) => { ((ViewportCanvasLite)o).OffsetPropertyChanged(e); }));
        #endregion

        #region ViewportCanvasCommand: Property used to send the canvas instance to the parents when it is loaded
        /// <summary>
        /// Each time a command is assigned it is executed with this control, handing the instance
        /// to whoever bound the property.
        /// </summary>
        public static readonly DependencyProperty SendViewportCanvasCommandProperty =
            DependencyProperty.Register("SendViewportCanvasCommand",
                typeof(RelayCommand<IViewportCanvasBase>), typeof(ViewportCanvasLite),
                new PropertyMetadata(null,
                    (o, e) => { ((ViewportCanvasLite)o).SendViewportCanvasCommandPropertyChanged(e); }));
        #endregion

        #region TransformationInfo: TransformationChangedEventArgs indicating pan/zoom events          
        /// <summary>
        /// Binds two-way by default so the control both reports zoom and pan and accepts them from
        /// the binding; the default instance is created once when the property is registered.
        /// </summary>
        public static readonly DependencyProperty TransformationInfoProperty = DependencyProperty.Register(
            "TransformationInfo", typeof(TransformationChangedEventArgs), typeof(ViewportCanvasLite),
            new FrameworkPropertyMetadata(new TransformationChangedEventArgs(),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => { ((ViewportCanvasLite)o).TransformationInfoChangedEventHandler(e); }));
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Clipping keeps a zoomed or panned image from drawing outside the control; building the
        /// visuals waits for Loaded.
        /// </summary>
        public ViewportCanvasLite()
        {
            ClipToBounds = true;
            Loaded += ViewportCanvasLoadedEventHandler;
            Unloaded += ViewportCanvasUnloadedEventHandler;
        }
        #endregion

        #region Methods
        #region Coordinate Translation Methods
        /// <summary>
        /// Multiplies by the ratio the translator derives from the displayed and source image
        /// sizes, so a diameter follows the current zoom.
        /// </summary>
        public double GetScaledDiameter(double diameter)
        {
            return diameter * ViewportToImageCoordinatesTranslator.GetScaleRatio(new Size(ViewportImageWidth, ViewportImageHeight), new Size(ImageWidth, ImageHeight));
        }

        /// <summary>
        /// Converts a canvas point to source-image pixels from the image's top-left anchor on the
        /// canvas, its displayed size and its source size.
        /// </summary>
        public PointF TranslatePointToImage(Point inputPoint)
        {
            return ViewportToImageCoordinatesTranslator.TranslatePointFromParent(inputPoint, ImageAnchorPosition, new Size(ViewportImageWidth, ViewportImageHeight), new Size(ImageWidth, ImageHeight));
        }

        /// <summary>
        /// Takes the same inputs as TranslatePointToImage and passes them to the translator's
        /// bounded variant.
        /// </summary>
        public PointF TranslateBoundedPointToImage(Point inputPoint)
        {
            return ViewportToImageCoordinatesTranslator.TranslateBoundedPointFromParent(inputPoint, ImageAnchorPosition, new Size(ViewportImageWidth, ViewportImageHeight), new Size(ImageWidth, ImageHeight));
        }

        /// <summary>
        /// Opposite direction: source-image pixels back to a canvas point, using the same anchor
        /// and sizes.
        /// </summary>
        public Point TranslatePointFromImage(PointF inputPoint)
        {
            return ViewportToImageCoordinatesTranslator.TranslatePointToParent(inputPoint, ImageAnchorPosition, new Size(ViewportImageWidth, ViewportImageHeight), new Size(ImageWidth, ImageHeight));
        }

        /// <summary>
        /// Reads the anchor and both sizes once so every point in the list uses the same snapshot
        /// and the property getters are not evaluated per point.
        /// </summary>
        public List<PointF> TranslatePointsToImage(List<Point> inputPoints)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var viewportSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var imageSize = new Size(ImageWidth, ImageHeight);
            return inputPoints.ConvertAll(x => ViewportToImageCoordinatesTranslator.TranslatePointFromParent(x, imageAnchorPosition, viewportSize, imageSize));
        }

        /// <summary>
        /// Batch form of TranslateBoundedPointToImage, sharing one snapshot of the anchor and sizes
        /// for all points.
        /// </summary>
        public List<PointF> TranslateBoundedPointsToImage(List<Point> inputPoints)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var viewportSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var imageSize = new Size(ImageWidth, ImageHeight);
            return inputPoints.ConvertAll(x => ViewportToImageCoordinatesTranslator.TranslateBoundedPointFromParent(x, imageAnchorPosition, viewportSize, imageSize));
        }

        /// <summary>
        /// Batch form of TranslatePointFromImage, sharing one snapshot of the anchor and sizes for
        /// all points.
        /// </summary>
        public List<Point> TranslatePointsFromImage(IReadOnlyList<PointF> inputPoints)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var viewportSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var imageSize = new Size(ImageWidth, ImageHeight);
            return inputPoints.ConvertAll<PointF, Point>(x => ViewportToImageCoordinatesTranslator.TranslatePointToParent(x, imageAnchorPosition, viewportSize, imageSize));
        }
        #endregion

        #region Other Methods
        public void DetachEvents() { }

        /// <summary>
        /// Creates the drawing layer on the first call and returns that same instance on every
        /// later call.
        /// </summary>
        public ICanvasDrawingLayerBase GetDrawingLayerBase()
        {
            if (m_DrawingLayer == null)
            {
                m_DrawingLayer = new CanvasDrawingLayerBase(this);
                Canvas drawingCanvasBase = m_DrawingLayer as Canvas;

                // Bound to this canvas's actual size so the layer always covers the whole viewport
                // regardless of zoom.
                drawingCanvasBase.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = this });
                drawingCanvasBase.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = this });

                SetZIndex(drawingCanvasBase, DRAWING_LAYER_ZINDEX);

                // Inserts the layer right after the background grid; if the grid has not been
                // added yet, IndexOf returns -1 and the layer goes to index 0.
                Children.Insert(Children.IndexOf(m_BackgroundImageGrid) + DRAWING_LAYER_ZINDEX, drawingCanvasBase);
            }

            return m_DrawingLayer;
        }
        #endregion
        #endregion

        #region Properties
        public ImageSource BackgroundImage
        {
            get => (ImageSource)GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }

        public float Brightness
        {
            get => (float)GetValue(BrightnessProperty);
            set => SetValue(BrightnessProperty, value);
        }

        public float Contrast
        {
            get => (float)GetValue(ContrastProperty);
            set => SetValue(ContrastProperty, value);
        }

        /// <summary>
        /// Top-left corner of the displayed image on this canvas: half the spare width left by the
        /// centering star columns plus the current pan. Example: canvas 1000 wide, overlay 600 wide
        /// and pan X 50 give 200 + 50 = 250. Scaling happens about the overlay's top-left, so that
        /// corner moves only with the pan. Before the controls exist the result is (0, 0).
        /// </summary>
        public Point ImageAnchorPosition
        {
            get
            {
                // Image Boundaries as Bounding Box
                if (m_TranslateTransform != null)
                {
                    var imageHalfWidth = (ActualWidth - m_OverlayCanvas.ActualWidth) / 2d;
                    var imageHalfHeight = (ActualHeight - m_OverlayCanvas.ActualHeight) / 2d;
                    return new Point(m_TranslateTransform.X + imageHalfWidth, m_TranslateTransform.Y + imageHalfHeight);
                }

                return default;
            }
        }

        /// <summary>
        /// Source image size in device-independent units, or 0 when no image is set.
        /// </summary>
        public double ImageHeight => BackgroundImage?.Height ?? 0;
        public double ImageWidth => BackgroundImage?.Width ?? 0;

        public BitmapScalingMode ImageZoomMode
        {
            get => (BitmapScalingMode)GetValue(ImageZoomModeProperty);
            set => SetValue(ImageZoomModeProperty, value);
        }

        public double OffsetX
        {
            get => (double)GetValue(OffsetXProperty);
            set => SetValue(OffsetXProperty, value);
        }

        public double OffsetY
        {
            get => (double)GetValue(OffsetYProperty);
            set => SetValue(OffsetYProperty, value);
        }

        public RelayCommand<IViewportCanvasBase> SendViewportCanvasCommand
        {
            get => (RelayCommand<IViewportCanvasBase>)GetValue(SendViewportCanvasCommandProperty);
            set => SetValue(SendViewportCanvasCommandProperty, value);
        }

        public TransformationChangedEventArgs TransformationInfo
        {
            get => (TransformationChangedEventArgs)GetValue(TransformationInfoProperty);
            set => SetValue(TransformationInfoProperty, value);
        }

        /// <summary>
        /// Displayed image size after zoom: the overlay's layout size times the scale, or 0 before
        /// the controls exist. Example: an overlay 400 wide at scale 2 gives 800.
        /// </summary>
        public double ViewportImageHeight => m_OverlayCanvas?.ActualHeight * m_ScaleTransform?.ScaleY ?? 0;
        public double ViewportImageWidth => m_OverlayCanvas?.ActualWidth * m_ScaleTransform?.ScaleX ?? 0;
        #endregion

        #region Delegate Event Methods
        /// <summary>
        /// Builds the background tree, wires the shared transforms into it and syncs pan, zoom and
        /// offset from the dependency properties; LoadControls is its only caller.
        /// </summary>
        private void AddBackgroundControls()
        {
            m_BackgroundControlsAdded = true;
            m_BackgroundImageGrid = new Grid() { Background = Brushes.Black };

            SetZIndex(m_BackgroundImageGrid, BACKGROUND_IMAGE_GRID_ZINDEX);

            // Necessary for proper scaling
            m_BackgroundImageGrid.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = this });
            m_BackgroundImageGrid.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = this });

            // Star, auto, star: the image column takes its content's width and the leftover space
            // splits evenly on both sides, centering the image.
            m_BackgroundImageGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            m_BackgroundImageGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            m_BackgroundImageGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // Transforms
            m_ScaleTransform = new ScaleTransform(1f, 1f);
            m_TranslateTransform = new TranslateTransform();
            m_OffsetTranslateTransform = new TranslateTransform();
            
            // Contrast/Brightness
            m_ContrastBrightnessEffect?.Clear();
            m_ContrastBrightnessEffect = new ContrastBrightnessEffect()
            {
                Brightness = Brightness,
                Contrast = Contrast
            };

            // BackgroundImage
            m_BackgroundImage = new Image();
            // Order matters: the offset is applied before scaling so it grows with zoom, then the
            // shared scale, then the shared pan.
            m_BackgroundImage.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                {
                    m_OffsetTranslateTransform,
                    m_ScaleTransform,
                    m_TranslateTransform 
                } 
            };
            m_BackgroundImage.Effect = m_ContrastBrightnessEffect;
            m_BackgroundImage.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.LowQuality);

            // Only the width is bound; the Image's height follows from its stretch and the
            // source's aspect ratio.
            m_BackgroundImage.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = this });
            m_BackgroundImage.SetBinding(Image.SourceProperty, new Binding("BackgroundImage") { Source = this });

            Grid.SetColumn(m_BackgroundImage, 1);
            RenderOptions.SetBitmapScalingMode(m_BackgroundImage, ImageZoomMode);

            // Contour Overlay
            m_OverlayCanvas = new Canvas();
            // Same scale and pan as the image but without the offset, so overlay content stays
            // aligned with the unoffset image position.
            m_OverlayCanvas.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                {
                    m_ScaleTransform, 
                    m_TranslateTransform 
                }
            };
            m_OverlayCanvas.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.LowQuality);
            // The overlay takes the image's laid-out size, which is the unscaled displayed size
            // behind ViewportImageWidth and ViewportImageHeight.
            m_OverlayCanvas.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = m_BackgroundImage });
            m_OverlayCanvas.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = m_BackgroundImage });

            Grid.SetColumn(m_OverlayCanvas, 1);
            RenderOptions.SetBitmapScalingMode(m_OverlayCanvas, ImageZoomMode);

            // Overlay Rectangle
            m_OverlayRectangle = new Rectangle()
            {
                Stroke = new SolidColorBrush(System.Windows.Media.Colors.White) {Opacity = 0.2d},
                StrokeThickness = 1d
            };
            // Binding the overlay's RenderTransform makes the outline share the overlay's
            // transform group, so it tracks every zoom and pan.
            m_OverlayRectangle.SetBinding(WidthProperty, new Binding() { Path = new PropertyPath("ActualWidth"), Source = m_OverlayCanvas });
            m_OverlayRectangle.SetBinding(HeightProperty, new Binding() { Path = new PropertyPath("ActualHeight"), Source = m_OverlayCanvas });
            m_OverlayRectangle.SetBinding(RenderTransformProperty, new Binding() { Path = new PropertyPath("RenderTransform"), Source = m_OverlayCanvas });
            Grid.SetColumn(m_OverlayRectangle, 1);

            // Background Rectangle
            m_BackgroundRectangle = new Rectangle()
            {
                Fill = new SolidColorBrush(Colors.LightBlue) { Opacity = 0.2d }
            };
            // Same size and transform bindings as the outline, giving a tinted backdrop exactly
            // under the displayed image.
            m_BackgroundRectangle.SetBinding(WidthProperty, new Binding() { Path = new PropertyPath("ActualWidth"), Source = m_OverlayCanvas });
            m_BackgroundRectangle.SetBinding(HeightProperty, new Binding() { Path = new PropertyPath("ActualHeight"), Source = m_OverlayCanvas });
            m_BackgroundRectangle.SetBinding(RenderTransformProperty, new Binding() { Path = new PropertyPath("RenderTransform"), Source = m_OverlayCanvas });
            Grid.SetColumn(m_BackgroundRectangle, 1);

            // Add the added controls to the collection
            m_BackgroundImageGrid.Children.Add(m_BackgroundRectangle);
            // Later children draw on top: the tinted rectangle added above sits under the image,
            // then the outline and the overlay canvas follow.
            m_BackgroundImageGrid.Children.Add(m_BackgroundImage);
            m_BackgroundImageGrid.Children.Add(m_OverlayRectangle);
            m_BackgroundImageGrid.Children.Add(m_OverlayCanvas);
            // The grid's size follows this canvas through its bindings, so canvas resizes reach
            // the drawing layer through this handler.
            m_BackgroundImageGrid.SizeChanged += ViewportCanvasSizeChangedEventHandler;

            // Index 0 together with the z-index of -1 keeps the grid beneath any children added
            // before or after.
            Children.Insert(0, m_BackgroundImageGrid);

            // Forces a layout pass so ActualWidth and ActualHeight are set before the transforms
            // are computed from them; without it they would still read 0.
            UpdateLayout();

            // these need to happen after a panel has been added to the current viewport
            ApplyTransformationInfo();
            UpdateOffsetTranslateTransform();

            // Set new render modes after changing background image
            m_BackgroundImage.SizeChanged += (sender, args) =>
            {
                // Reapplies the scaling mode to the overlay whenever the displayed image size
                // changes.
                if (m_OverlayCanvas is not null)
                {
                    RenderOptions.SetBitmapScalingMode(m_OverlayCanvas, ImageZoomMode);
                }

                // Tries to keep the image in view when its size changes
                if(m_TranslateTransform != null)
                {
                    // Scales the pan by the resize ratio so the same part of the image stays in
                    // view. Example: width 400 to 600 with X at -60 gives -90. A first layout from
                    // size 0, or an unchanged size, only refreshes the offset, whose pixel value
                    // depends on the displayed size.
                    if (args.PreviousSize is { Width: > 0, Height: > 0 } && 
                        args.NewSize is { Width: > 0, Height: > 0 } && 
                        !args.PreviousSize.Equals(args.NewSize))
                    {
                        m_TranslateTransform.X *= args.NewSize.Width / args.PreviousSize.Width;
                        m_TranslateTransform.Y *= args.NewSize.Height / args.PreviousSize.Height;
                        UpdateOffsetTranslateTransform();
                        UpdateLayout();
                        // Reports the rescaled pan back through TransformationInfo.
                        UpdateTransformationInfo();
                    }
                    else
                    {
                        UpdateOffsetTranslateTransform();
                        UpdateLayout();
                    } 
                }
            };
        }

        #region Apply Transformation Information
        /// <summary>
        /// Subtracts a pixel delta from the pan and reports the new state; returns false before the
        /// controls exist.
        /// </summary>
        private bool ApplyPanFactor(Point panFactor)
        {
            if (m_TranslateTransform != null)
            {
                m_TranslateTransform.X -= panFactor.X;
                m_TranslateTransform.Y -= panFactor.Y;
                UpdateTransformationInfo();

                m_DrawingLayer?.CallResizeHandlers();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds scale and pan from TransformationInfo. Scale is set first because
        /// ViewportImageWidth reads it. The first term keeps the image centred, since scaling is
        /// about the overlay's top-left; the second adds the pan as a fraction of the displayed
        /// size. Example: overlay 400 wide, zoom 2, pan 0.1 gives -(800 - 400) * 0.5 + 0.1 * 800 =
        /// -120.
        /// </summary>
        private void ApplyTransformationInfo()
        {
            if (m_ScaleTransform is null ||
                m_TranslateTransform is null ||
                m_OverlayCanvas is null)
            {
                return;
            }

            m_ScaleTransform.ScaleX = TransformationInfo.ZoomFactor;
            m_ScaleTransform.ScaleY = TransformationInfo.ZoomFactor;

            m_TranslateTransform.X = -(ViewportImageWidth - m_OverlayCanvas.ActualWidth) * 0.5
                                            + TransformationInfo.PanFactor.X * ViewportImageWidth;
            m_TranslateTransform.Y = -(ViewportImageHeight - m_OverlayCanvas.ActualHeight) * 0.5
                                            + TransformationInfo.PanFactor.Y * ViewportImageHeight;
        }

        /// <summary>
        /// Zooms about a point in the overlay's unscaled coordinates: shifting the pan by that
        /// position times the scale change keeps the point fixed on screen. Example: position (100,
        /// 50) with scale going from 1 to 2 moves the pan by (-100, -50). Returns false before the
        /// controls exist.
        /// </summary>
        public bool ApplyZoomFactor(double zoomFactor, Point position, bool changePropertyValue)
        {
            if (m_ScaleTransform != null && m_TranslateTransform != null)
            {
                // normalize pan position to the position where the zoom was performed
                m_TranslateTransform.X -= position.X * (zoomFactor - m_ScaleTransform.ScaleX);
                m_TranslateTransform.Y -= position.Y * (zoomFactor - m_ScaleTransform.ScaleY);

                // scale the image by the value given by the user
                m_ScaleTransform.ScaleX = m_ScaleTransform.ScaleY = zoomFactor;

                // reset the pan factor after resetting zoom factor (backgroundImage is smaller than the viewport)
                if (ViewportImageWidth <= ActualWidth &&
                    ViewportImageHeight <= ActualHeight)
                {
                    ResetPan();
                }

                // Runs after any ResetPan so the reported pan factor matches the final translate
                // values.
                UpdateTransformationInfo();

                m_DrawingLayer?.CallResizeHandlers();
                return true;
            }

            return false;
        }
        #endregion

        #region Load/Set Image Controls
        /// <summary>
        /// Builds the controls, then makes sure the effect carries any contrast and brightness that
        /// differ from the defaults.
        /// </summary>
        private void LoadControls()
        {
            // Original Controls; Parent is No Longer Layout Root
            AddBackgroundControls();

            // These need to happen after every modification of first set of controls
            if (Contrast != DEFAULT_CONTRAST)
            {
                m_ContrastBrightnessEffect.Contrast = Contrast;
            }
            if (Brightness != DEFAULT_BRIGHTNESS)
            {
                m_ContrastBrightnessEffect.Brightness = Brightness;
            }

        }

        /// <summary>
        /// Zeroes the pixel pan and the stored pan factor in place, which raises no property
        /// change; ApplyZoomFactor reports the result afterwards. Without an image nothing is
        /// reset, but the drawing layer is notified either way.
        /// </summary>
        private void ResetPan()
        {
            // Not for z-axis
            if (m_TranslateTransform != null && BackgroundImage != null)
            {
                m_TranslateTransform.X = m_TranslateTransform.Y = 0;
                TransformationInfo.PanFactor = new Point();
            }

            m_DrawingLayer?.CallResizeHandlers();
        }
        #endregion
        
        /// <summary>
        /// Converts OffsetX and OffsetY from source units to displayed pixels. Example: OffsetX 10,
        /// source width 1000 and displayed width 500 give 5. Skipped until an image and the
        /// controls exist.
        /// </summary>
        private void UpdateOffsetTranslateTransform()
        {
            if (m_OffsetTranslateTransform != null && BackgroundImage != null && m_BackgroundImage != null)
            {
                // Specific offset
                m_OffsetTranslateTransform.X = OffsetX / BackgroundImage.Width * m_BackgroundImage.ActualWidth;
                m_OffsetTranslateTransform.Y = OffsetY / BackgroundImage.Height * m_BackgroundImage.ActualHeight;
            }
        }

        /// <summary>
        /// Inverse of ApplyTransformationInfo: the pan factor is how far the scaled image's centre
        /// sits from the overlay's unscaled centre, as a fraction of the displayed size. Example: X
        /// -120, displayed width 800, overlay 400 gives (280 - 200) / 800 = 0.1. The scale and
        /// translate transforms are created together with the overlay, so the overlay check covers
        /// them too.
        /// </summary>
        private void UpdateTransformationInfo()
        {
            if (m_OverlayCanvas is null)
            {
                // not yet fully loaded
                return;
            }

            // Pan
            var overlayCenterPoint = new Point(
                m_TranslateTransform.X + ViewportImageWidth * 0.5,
                m_TranslateTransform.Y + ViewportImageHeight * 0.5);
            var overlayCenterPointPostTranslation = new Point(
                m_OverlayCanvas.ActualWidth * 0.5,
                m_OverlayCanvas.ActualHeight * 0.5);
            var panDistanceFromCenter = new Point(
                overlayCenterPoint.X - overlayCenterPointPostTranslation.X,
                overlayCenterPoint.Y - overlayCenterPointPostTranslation.Y);
            var newPanFactor = new Point(
                panDistanceFromCenter.X / ViewportImageWidth,
                panDistanceFromCenter.Y / ViewportImageHeight);

            // Zoom 
            TransformationChangedEventArgs updatedTransformation = new TransformationChangedEventArgs()
            {
                PanFactor = newPanFactor,
                ZoomFactor = m_ScaleTransform.ScaleX
            };

            // Assigns a new instance only on a real change, so the two-way binding and the change
            // callback fire just when zoom or pan actually moved.
            if (!TransformationInfo.Equals(updatedTransformation))
            {
                TransformationInfo = updatedTransformation;
            }
        }
        #endregion

        #region Callback Functions
        /// <summary>
        /// The first load with an image builds the controls; without an image the BackgroundImage
        /// callback does it later. On a reload after Unloaded, the effect is recreated from the
        /// current values.
        /// </summary>
        private void ViewportCanvasLoadedEventHandler(object sender, EventArgs eventArgs)
        {
            if (BackgroundImage != null &&
                m_OverlayCanvas == null &&
                !m_BackgroundControlsAdded)
            {
                LoadControls();
            }
            else if (m_BackgroundControlsAdded && m_ContrastBrightnessEffect == null)
            {
                // Unloading dropped the effect; a new one takes the current values.
                m_ContrastBrightnessEffect = new ContrastBrightnessEffect() { Brightness = Brightness, Contrast = Contrast };
                m_BackgroundImage.Effect = m_ContrastBrightnessEffect;
            }
        }

        /// <summary>
        /// Releases the effect while the control is unloaded; the next Loaded creates a fresh one.
        /// </summary>
        private void ViewportCanvasUnloadedEventHandler(object sender, RoutedEventArgs eventArgs)
        {
            if (m_ContrastBrightnessEffect != null)
            {
                m_ContrastBrightnessEffect.Clear();
                m_BackgroundImage.Effect = null;
                m_ContrastBrightnessEffect = null;
            }
        }

        /// <summary>
        /// Lets the drawing layer react to the background grid changing size.
        /// </summary>
        private void ViewportCanvasSizeChangedEventHandler(object sender, SizeChangedEventArgs eventArgs)
        {
            m_DrawingLayer?.CallResizeHandlers();
        }

        /// <summary>
        /// Reapplies only when the value differs. A value assigned by UpdateTransformationInfo was
        /// computed from the current transforms, so applying it back reproduces them; the drawing
        /// layer is notified in every case.
        /// </summary>
        private void TransformationInfoChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            if (!eventArgs.OldValue.Equals(eventArgs.NewValue))
            {
                ApplyTransformationInfo();
            }

            m_DrawingLayer?.CallResizeHandlers();
        }
        #endregion

        #region Delegate Event Handlers

        /// <summary>
        /// Called when the SendViewportCanvasCommand value changes to return the viewport instance to the parent
        /// </summary>
        private void SendViewportCanvasCommandPropertyChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            // Execute command that returns this viewport's reference back to its parent
            SendViewportCanvasCommand?.Execute(this);
        }

        /// <summary>
        /// Called when the Brightness DependencyProperty value changes for the ViewportCanvasBase control
        /// </summary>
        private void BrightnessChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            // Both checks mean the controls are built; before that, AddBackgroundControls picks up
            // the value when it creates the effect.
            if (m_ContrastBrightnessEffect != null && m_OverlayCanvas != null)
            {
                m_ContrastBrightnessEffect.Brightness = Brightness;
            }
        }

        /// <summary>
        /// Called when the Contrast DependencyProperty value changes for the ViewportCanvasBase control
        /// </summary>
        private void ContrastChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            // Same guard as Brightness; earlier values are read when the effect is created.
            if (m_ContrastBrightnessEffect != null && m_OverlayCanvas != null)
            {
                m_ContrastBrightnessEffect.Contrast = Contrast;
            }
        }

        /// <summary>
        /// Called when the ImageZoomMode DependencyProperty value changes for the ViewportCanvasBase control
        /// </summary>
        private void ImageRenderModeChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            // Do not execute function if still in the constructor
            m_OverlayCanvas?.SetValue(RenderOptions.BitmapScalingModeProperty, eventArgs.NewValue);
        }

        /// <summary>
        /// Called when the BackgroundImageProperty value changes for the ViewportCanvasBase control
        /// </summary>
        private void BackgroundImageChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            // Builds the controls once, on the first image set while loaded; before Loaded, the
            // Loaded handler does it instead.
            if (IsLoaded && !m_BackgroundControlsAdded)
            {
                LoadControls();
            }
        }

        /// <summary>
        /// Called when either of the offset properties change
        /// </summary>
        private void OffsetPropertyChanged(DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Either offset change recomputes both axes from the current OffsetX and OffsetY.
            UpdateOffsetTranslateTransform();
        }
        #endregion
    }
}
