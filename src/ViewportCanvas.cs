using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZalnoVex.AnalysisApplication.Common;
using ZalnoVex.AnalysisApplication.DefineEditDrawing;
using ZalnoVex.AnalysisApplication.Helpers;
using ZalnoVex.AnalysisApplication.ImageSet;
using ZalnoVex.AnalysisApplication.Settings;
using ZalnoVex.AnalysisApplication.UISnapshotTools;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// The viewport canvas.
    /// </summary>
    public class ViewportCanvas : SnapshotControl, IViewportCanvas
    {
        #region Constants

        /// <summary>
        /// The background image grid z index.
        /// </summary>
        private const int BACKGROUND_IMAGE_GRID_ZINDEX = -1;

        /// <summary>
        /// The default brightness.
        /// </summary>
        private const float DEFAULT_BRIGHTNESS = 50f;

        /// <summary>
        /// The default contrast.
        /// </summary>
        private const float DEFAULT_CONTRAST = 50f;

        /// <summary>
        /// The default contrast brightness step.
        /// </summary>
        private const double DEFAULT_CONTRAST_BRIGHTNESS_STEP = 5d;

        /// <summary>
        /// The default image zoom mode.
        /// </summary>
        private const BitmapScalingMode DEFAULT_IMAGE_ZOOM_MODE = BitmapScalingMode.NearestNeighbor;

        /// <summary>
        /// The drawing Z-index.
        /// </summary>
        private const int DRAWING_LAYER_ZINDEX = 1;

        /// <summary>
        /// The default max zoom.
        /// </summary>
        private const double DEFAULT_MAX_ZOOM = 10d;

        /// <summary>
        /// The default min zoom.
        /// </summary>
        private const double DEFAULT_MIN_ZOOM = 1d;

        /// <summary>
        /// The default the outer area size.
        /// </summary>
        private const byte DEFAULT_OUTER_AREA_SIZE = 10;

        /// <summary>
        /// The default reverse zoom gesture.
        /// </summary>
        private const bool DEFAULT_REVERSE_ZOOM_GESTURE = false;

        /// <summary>
        /// The default zoom step.
        /// </summary>
        private const double DEFAULT_ZOOM_STEP = 0.1d;

        /// <summary>
        /// The max brightness value.
        /// </summary>
        private const double MAX_BRIGHTNESS_VALUE = 100d;

        /// <summary>
        /// The max contrast value.
        /// </summary>
        private const double MAX_CONTRAST_VALUE = 100d;

        /// <summary>
        /// The min brightness value.
        /// </summary>
        private const double MIN_BRIGHTNESS_VALUE = 0d;

        /// <summary>
        /// The min contrast value.
        /// </summary>
        private const double MIN_CONTRAST_VALUE = 0d;

        /// <summary>
        /// The navigation control name.
        /// </summary>
        private const string NAVIGATION_CONTROL_NAME = "NavigationControls";

        /// <summary>
        /// The pixel width when image is empty.
        /// </summary>
        private const double PIXEL_WIDTH_EMPTY_IMAGE = 4d;

        #endregion

        #region Fields

        /// <summary>
        /// The background image.
        /// </summary>
        private Image m_BackgroundImage;

        /// <summary>
        /// The background image grid.
        /// </summary>
        private Grid m_BackgroundImageGrid;

        /// <summary>
        /// The background rectangle.
        /// </summary>
        private Rectangle m_BackgroundRectangle;

        /// <summary>
        /// Indicates whether background controls are added.
        /// </summary>
        private bool m_BackgroundControlsAdded;

        /// <summary>
        /// The contrast brightness changed indicator.
        /// </summary>
        private bool m_ContrastBrightnessChanged;

        /// <summary>
        /// The contrast brightness effect.
        /// </summary>
        private ContrastBrightnessEffect m_ContrastBrightnessEffect;

        /// <summary>
        /// The drawing layer.
        /// </summary>
        private ICanvasDrawingLayer m_DrawingLayer;

        /// <summary>
        /// Indicates whether the input handlers are attached; Loaded attaches them only once.
        /// </summary>
        private bool m_EventHandlersAttached;

        /// <summary>
        /// Indicates whether the background image is present.
        /// </summary>
        private bool m_IsBackgroundImagePresent;

        /// <summary>
        /// The last mouse cursor position.
        /// </summary>
        private Point m_LastMousePosition;

        /// <summary>
        /// The magnifier that provides enlarged image.
        /// </summary>
        private MagnifyingGlass m_MagnifyingGlass;

        /// <summary>
        /// The overlay canvas.
        /// </summary>
        private Canvas m_OverlayCanvas;

        /// <summary>
        /// The overlay rectangle.
        /// </summary>
        private Rectangle m_OverlayRectangle;

        /// <summary>
        /// Shows whether location of outer part of mouse is captured.
        /// </summary>
        private bool m_OuterAreaMouseCaptured;

        /// <summary>
        /// The outer area highlight rectangle.
        /// </summary>
        private Rect m_OuterAreaHighlightRectangle;

        /// <summary>
        /// Back up state parameters
        /// </summary>
        private double[] m_StateParameters;

        /// <summary>
        /// The offset transformation.
        /// </summary>
        private TranslateTransform m_OffsetTranslateTransform;

        /// <summary>
        /// Scale transformation.
        /// </summary>
        private ScaleTransform m_ScaleTransform;

        /// <summary>
        /// Translate transformation.
        /// </summary>
        private TranslateTransform m_TranslateTransform;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the background image.
        /// </summary>
        /// <value> The background image. </value>
        public ImageSource BackgroundImage
        {
            get => (ImageSource) GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }

        /// <summary>
        /// Gets or sets the brightness.
        /// </summary>
        public float Brightness
        {
            get => (float) GetValue(BrightnessProperty);
            set => SetValue(BrightnessProperty, value);
        }

        private bool ContextMenuLocked => LockViewportActions == ViewportActionsLock.PanZoomRotateContextMenu ||
                                          LockViewportActions == ViewportActionsLock.AllExceptMagnifier;

        /// <summary>
        /// Gets or sets the contrast.
        /// </summary>
        public float Contrast
        {
            get => (float) GetValue(ContrastProperty);
            set => SetValue(ContrastProperty, value);
        }

        /// <summary>
        /// Gets or sets the contrast brightness step.
        /// </summary>
        public double ContrastBrightnessStep
        {
            get => (double) GetValue(ContrastBrightnessStepProperty);
            set => SetValue(ContrastBrightnessStepProperty, value);
        }

        /// <summary>
        /// Gets the cursor in pan area.
        /// </summary>
        public bool CursorInPanArea { get; private set; }

        /// <summary>
        /// Gets or sets the 1-based frame number
        /// </summary>
        public int FrameNumber
        {
            get => (int) GetValue(FrameNumberProperty);
            set => SetValue(FrameNumberProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control should claim keyboard focus.
        /// </summary>
        public bool ClaimFocusTrigger
        {
            get => (bool) GetValue(ClaimFocusTriggerProperty);
            set => SetValue(ClaimFocusTriggerProperty, value);
        }

        /// <summary>
        /// Gets the image anchor position.
        /// </summary>
        public Point ImageAnchorPosition
        {
            get
            {
                var result = new Point();

                if (m_TranslateTransform != null)
                {
                    // The overlay canvas is centred in the middle star column, so half of the
                    // leftover width is added to convert to control coordinates.
                    var parentOffsetX = (ActualWidth - m_OverlayCanvas.ActualWidth)*0.5;
                    var parentOffsetY = (ActualHeight - m_OverlayCanvas.ActualHeight)*0.5;

                    result = new Point(m_TranslateTransform.X + parentOffsetX,
                                       m_TranslateTransform.Y + parentOffsetY);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the image height.
        /// </summary>
        public double ImageHeight
        {
            get
            {
                if (!Guid.Empty.Equals(ImageSetId))
                {
                    var imageSet = ImageSetManager.Instance.GetImageSet(ImageSetId, false);
                    return imageSet.GeneralImageInfo.ImageHeight;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the image set id.
        /// </summary>
        public Guid ImageSetId
        {
            get => (Guid) GetValue(ImageSetIdProperty);
            set => SetValue(ImageSetIdProperty, value);
        }

        /// <summary>
        /// Gets the image width.
        /// </summary>
        public double ImageWidth
        {
            get
            {
                if (!Guid.Empty.Equals(ImageSetId))
                {
                    var imageSet = ImageSetManager.Instance.GetImageSet(ImageSetId, false);
                    return imageSet.GeneralImageInfo.ImageWidth;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the image zoom mode.
        /// </summary>
        public BitmapScalingMode ImageZoomMode
        {
            get => (BitmapScalingMode) GetValue(ImageZoomModeProperty);
            set => SetValue(ImageZoomModeProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether is context menu shown.
        /// </summary>
        public bool IsContextMenuShown
        {
            get => (bool) GetValue(IsContextMenuShownProperty);
            set => SetValue(IsContextMenuShownProperty, value);
        }

        /// <summary>
        /// Loading flag.
        /// </summary>
        public bool IsLoading
        {
            get => (bool) GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the magnifying glass is enabled.
        /// </summary>
        public bool IsMagnifyingGlassEnabled
        {
            get => (bool) GetValue(IsMagnifyingGlassEnabledProperty);
            set => SetValue(IsMagnifyingGlassEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether lock pan.
        /// </summary>
        public bool LockPan { get; set; }

        /// <summary>
        /// Gets or sets the actions which are locked for the viewport canvas.
        /// </summary>
        public ViewportActionsLock LockViewportActions
        {
            get => (ViewportActionsLock) GetValue(LockViewportActionsProperty);
            set => SetValue(LockViewportActionsProperty, value);
        }

        /// <summary>
        /// Gets or sets the max brightness.
        /// </summary>
        public double MaxBrightness
        {
            get => (double) GetValue(MaxBrightnessProperty);
            set => SetValue(MaxBrightnessProperty, value);
        }

        /// <summary>
        /// Gets or sets the max contrast.
        /// </summary>
        public double MaxContrast
        {
            get => (double) GetValue(MaxContrastProperty);
            set => SetValue(MaxContrastProperty, value);
        }

        /// <summary>
        /// Gets or sets the max zoom.
        /// </summary>
        public double MaxZoom
        {
            get => (double) GetValue(MaxZoomProperty);
            set => SetValue(MaxZoomProperty, value);
        }

        /// <summary>
        /// Gets or sets the min brightness.
        /// </summary>
        public double MinBrightness
        {
            get => (double) GetValue(MinBrightnessProperty);
            set => SetValue(MinBrightnessProperty, value);
        }

        /// <summary>
        /// Gets or sets the min contrast.
        /// </summary>
        public double MinContrast
        {
            get => (double) GetValue(MinContrastProperty);
            set => SetValue(MinContrastProperty, value);
        }

        /// <summary>
        /// Gets or sets the min zoom.
        /// </summary>
        public double MinZoom
        {
            get => (double) GetValue(MinZoomProperty);
            set => SetValue(MinZoomProperty, value);
        }

        /// <summary>
        /// Gets or sets the offset X.
        /// </summary>
        public double OffsetX
        {
            get => (double) GetValue(OffsetXProperty);
            set => SetValue(OffsetXProperty, value);
        }

        /// <summary>
        /// Gets or sets the offset Y.
        /// </summary>
        public double OffsetY
        {
            get => (double) GetValue(OffsetYProperty);
            set => SetValue(OffsetYProperty, value);
        }

        /// <summary>
        /// Gets or sets the outer area size.
        /// </summary>
        public byte OuterAreaSize
        {
            get => (byte) GetValue(OuterAreaSizeProperty);
            set => SetValue(OuterAreaSizeProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether pan finished.
        /// </summary>
        public bool PanFinished
        {
            get => (bool) GetValue(PanFinishedProperty);
            set => SetValue(PanFinishedProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether prepare snapshot.
        /// </summary>
        public bool PrepareSnapshot
        {
            get => (bool) GetValue(PrepareSnapshotProperty);
            set => SetValue(PrepareSnapshotProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the zoom gesture is reversed.
        /// </summary>
        public bool ReverseZoomGesture
        {
            get => (bool) GetValue(ReverseZoomGestureProperty);
            set => SetValue(ReverseZoomGestureProperty, value);
        }

        /// <summary>
        /// Gets or sets the transformation info.
        /// </summary>
        /// <value> The transformation info. </value>
        public TransformationChangedEventArgs TransformationInfo
        {
            get => (TransformationChangedEventArgs) GetValue(TransformationInfoProperty);
            set => SetValue(TransformationInfoProperty, value);
        }

        /// <summary>
        /// Gets the viewport image height.
        /// </summary>
        public double ViewportImageHeight
        {
            get
            {
                if (m_OverlayCanvas != null)
                {
                    return m_OverlayCanvas.ActualHeight*m_ScaleTransform.ScaleY;
                }
                
                return 0.0;
            }
        }

        /// <summary>
        /// Gets the viewport image width.
        /// </summary>
        public double ViewportImageWidth
        {
            get
            {
                if (m_OverlayCanvas != null)
                {
                    return m_OverlayCanvas.ActualWidth*m_ScaleTransform.ScaleX;
                }

                return 0.0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether zoom finished.
        /// </summary>
        public bool ZoomFinished
        {
            get => (bool) GetValue(ZoomFinishedProperty);
            set => SetValue(ZoomFinishedProperty, value);
        }

        /// <summary>
        /// Gets or sets the zoom step.
        /// </summary>
        /// <value> The zoom step. </value>
        public double ZoomStep
        {
            get => (double) GetValue(ZoomStepProperty);
            set => SetValue(ZoomStepProperty, value);
        }

        #region IInputElement Implementation

        double IViewportCanvas.ActualWidth => base.ActualWidth;

        double IViewportCanvas.ActualHeight => base.ActualHeight;

        #endregion

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The background image property.
        /// </summary>
        public static readonly DependencyProperty BackgroundImageProperty = DependencyProperty.Register(
            "BackgroundImage",
            typeof(ImageSource),
            typeof(ViewportCanvas),
            new PropertyMetadata(
                null,
                (o, e) => ((ViewportCanvas) o).BackgroundImageChangedEventHandler(e)));

        /// <summary>
        /// The zoom step property.
        /// </summary>
        public static readonly DependencyProperty ZoomStepProperty = DependencyProperty.Register("ZoomStep",
                                                                                                 typeof(double),
                                                                                                 typeof(ViewportCanvas),
                                                                                                 new PropertyMetadata(
                                                                                                     DEFAULT_ZOOM_STEP));

        /// <summary>
        /// The min zoom argument property.
        /// </summary>
        public static readonly DependencyProperty MinZoomProperty = DependencyProperty.Register("MinZoom",
            typeof(double), typeof(ViewportCanvas),
            new PropertyMetadata(DEFAULT_MIN_ZOOM));

        /// <summary>
        /// The max zoom argument property.
        /// </summary>
        public static readonly DependencyProperty MaxZoomProperty = DependencyProperty.Register("MaxZoom",
            typeof(double), typeof(ViewportCanvas),
            new PropertyMetadata(DEFAULT_MAX_ZOOM));

        /// <summary>
        /// The reverse zoom gesture argument property.
        /// </summary>
        public static readonly DependencyProperty ReverseZoomGestureProperty =
            DependencyProperty.Register("ReverseZoomGesture",
                                        typeof(bool),
                                        typeof(ViewportCanvas),
                                        new PropertyMetadata(DEFAULT_REVERSE_ZOOM_GESTURE));

        /// <summary>
        /// The zoom finished property.
        /// </summary>
        public static readonly DependencyProperty ZoomFinishedProperty = DependencyProperty.Register("ZoomFinished",
                                                                                                      typeof(bool),
                                                                                                      typeof(
                                                                                                          ViewportCanvas),
                                                                                                      new PropertyMetadata
                                                                                                          (true));

        /// <summary>
        /// The transformation info property.
        /// </summary>
        public static readonly DependencyProperty TransformationInfoProperty =
            DependencyProperty.Register("TransformationInfo",
                                        typeof(TransformationChangedEventArgs),
                                        typeof(ViewportCanvas),
                                        new FrameworkPropertyMetadata(new TransformationChangedEventArgs(),
                                                                      FrameworkPropertyMetadataOptions
                                                                          .BindsTwoWayByDefault,
                                                                      (o, e) =>
                                                                          ((ViewportCanvas) o)
                                                                              .TransformationInfoChangedEventHandler(e)));

        /// <summary>
        /// The pan finished argument property.
        /// </summary>
        public static readonly DependencyProperty PanFinishedProperty = DependencyProperty.Register("PanFinished",
            typeof(bool), typeof(ViewportCanvas),
            new PropertyMetadata(true));

        /// <summary>
        /// The outer area size property.
        /// </summary>
        public static readonly DependencyProperty OuterAreaSizeProperty = DependencyProperty.Register(
            "OuterAreaSize",
            typeof(byte),
            typeof(ViewportCanvas),
            new PropertyMetadata(
                DEFAULT_OUTER_AREA_SIZE,
                (o, e) => ((ViewportCanvas) o).SetHighlightAreaGeometry()));

        /// <summary>
        /// The brightness property.
        /// </summary>
        public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register("Brightness",
                                                                                                   typeof(float),
                                                                                                   typeof(
                                                                                                       ViewportCanvas),
                                                                                                   new PropertyMetadata(
                                                                                                       DEFAULT_BRIGHTNESS,
                                                                                                       (o, e) =>
                                                                                                       ((ViewportCanvas)
                                                                                                           o)
                                                                                                       .BrightnessChangedEventHandler
                                                                                                           (e)));

        /// <summary>
        /// The min brightness property.
        /// </summary>
        public static readonly DependencyProperty MinBrightnessProperty = DependencyProperty.Register("MinBrightness",
            typeof(double), typeof(ViewportCanvas),
            new PropertyMetadata(MIN_BRIGHTNESS_VALUE));

        /// <summary>
        /// The max brightness property.
        /// </summary>
        public static readonly DependencyProperty MaxBrightnessProperty = DependencyProperty.Register("MaxBrightness",
            typeof(double), typeof(ViewportCanvas),
            new PropertyMetadata(MAX_BRIGHTNESS_VALUE));

        /// <summary>
        /// The contrast property.
        /// </summary>
        public static readonly DependencyProperty ContrastProperty = DependencyProperty.Register("Contrast",
                                                                                                 typeof(float),
                                                                                                 typeof(ViewportCanvas),
                                                                                                 new PropertyMetadata(
                                                                                                     DEFAULT_CONTRAST,
                                                                                                     (o, e) =>
                                                                                                     ((ViewportCanvas)o)
                                                                                                         .ContrastChangedEventHandler
                                                                                                         (e)));

        /// <summary>
        /// The min contrast property.
        /// </summary>
        public static readonly DependencyProperty MinContrastProperty = DependencyProperty.Register("MinContrast",
            typeof(double), typeof(ViewportCanvas),
            new PropertyMetadata(MIN_CONTRAST_VALUE));

        /// <summary>
        /// The max contrast property.
        /// </summary>
        public static readonly DependencyProperty MaxContrastProperty = DependencyProperty.Register("MaxContrast",
            typeof(double), typeof(ViewportCanvas),
            new PropertyMetadata(MAX_CONTRAST_VALUE));

        /// <summary>
        /// The contrast brightness step property.
        /// </summary>
        public static readonly DependencyProperty ContrastBrightnessStepProperty = DependencyProperty.Register(
            "ContrastBrightnessStep",
            typeof(double),
            typeof(ViewportCanvas),
            new PropertyMetadata(DEFAULT_CONTRAST_BRIGHTNESS_STEP));

        /// <summary>
        /// The image zoom mode property.
        /// </summary>
        public static readonly DependencyProperty ImageZoomModeProperty = DependencyProperty.Register("ImageZoomMode",
            typeof(BitmapScalingMode), typeof(ViewportCanvas),
            new PropertyMetadata(DEFAULT_IMAGE_ZOOM_MODE, (o, e) => ((ViewportCanvas) o)
                .ImageRenderModeChangedEventHandler(
                    e)));

        /// <summary>
        /// The is magnifying glass enabled property.
        /// </summary>
        public static readonly DependencyProperty IsMagnifyingGlassEnabledProperty =
            DependencyProperty.Register(
                "IsMagnifyingGlassEnabled",
                typeof(bool),
                typeof(ViewportCanvas),
                new PropertyMetadata(false, (o, e) => (( ViewportCanvas ) o).
                        IsMagnifyingGlassEnabledValueChangedEventHandler(e)));

        /// <summary>
        /// The image set id property.
        /// </summary>
        public static readonly DependencyProperty ImageSetIdProperty = DependencyProperty.Register("ImageSetId",
            typeof(Guid),
            typeof(ViewportCanvas),
            new PropertyMetadata(Guid.Empty));

        /// <summary>
        /// The frame number property.
        /// </summary>
        public static readonly DependencyProperty FrameNumberProperty = DependencyProperty.Register("FrameNumber",
            typeof(int), typeof(ViewportCanvas), new PropertyMetadata(0));

        /// <summary>
        /// The prepare snapshot property.
        /// </summary>
        public static readonly DependencyProperty PrepareSnapshotProperty = DependencyProperty.Register(
            "PrepareSnapshot",
            typeof(bool),
            typeof(ViewportCanvas),
            new PropertyMetadata(false, (o, e) => ((ViewportCanvas) o).PrepareSnapshotChangedEventHandler(e)));

        /// <summary>
        /// The lock viewport actions property.
        /// </summary>
        public static readonly DependencyProperty LockViewportActionsProperty = DependencyProperty.Register(
            "LockViewportActions",
            typeof(ViewportActionsLock),
            typeof(ViewportCanvas),
            new PropertyMetadata(ViewportActionsLock.None,
                                 (o, e) => ((ViewportCanvas) o).LockViewportActionsChangedEventHandler(e)));

        /// <summary>
        /// The offset X property.
        /// </summary>
        public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register("OffsetX",
                                                                                                typeof(double),
                                                                                                typeof(ViewportCanvas),
                                                                                                new PropertyMetadata(0.0,
                                                                                                                     (o, e)
                                                                                                                         =>
                                                                                                                     ((ViewportCanvas)o)
                                                                                                                         .OffsetPropertyChanged
                                                                                                                         (e)));

        /// <summary>
        /// The offset Y property.
        /// </summary>
        public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register("OffsetY",
                                                                                                typeof(double),
                                                                                                typeof(ViewportCanvas),
                                                                                                new PropertyMetadata(0.0,
                                                                                                                     (o, e)
                                                                                                                         =>
                                                                                                                     ((ViewportCanvas)o)
                                                                                                                         .OffsetPropertyChanged
                                                                                                                         (e)));


        /// <summary>
        /// The IsLoading flag property.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading",
                                                                                                  typeof(bool),
                                             typeof(ViewportCanvas),
                                             new PropertyMetadata(false, (o, e) => ((ViewportCanvas)o).OnIsLoadingChanged(e)));
        

        /// <summary>
        /// IsContextMenuShown property.
        /// </summary>
        public static readonly DependencyProperty IsContextMenuShownProperty =
            DependencyProperty.Register("IsContextMenuShown",
                                        typeof(bool),
                                        typeof(ViewportCanvas), new PropertyMetadata(false));

        /// <summary>
        /// The setting that triggers changing keyboard focus binding.
        /// </summary>
        public static readonly DependencyProperty ClaimFocusTriggerProperty =
            DependencyProperty.Register(
            nameof(ClaimFocusTrigger),
            typeof(bool),
            typeof(ViewportCanvas), new PropertyMetadata(false,
                                             (o, e) => ((ViewportCanvas)o).OnClaimFocusTriggered()));

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewportCanvas"/> class.
        /// </summary>
        public ViewportCanvas()
        {
            ClipToBounds = true;
            Loaded += ViewportCanvasLoadedEventHandler;
            Unloaded += ViewportCanvasUnloadedEventHandler;

            Focusable = true;
            Focus();
        }

        #endregion

        #region Public Methods

        public ICanvasDrawingLayer GetDrawingLayer()
        {
            // The cast requires the layer to be the concrete CanvasDrawingLayer, which is always
            // the case for this class.
            return (CanvasDrawingLayer) GetDrawingLayerBase();
        }

        public ICanvasDrawingLayerBase GetDrawingLayerBase()
        {
            if (m_DrawingLayer == null)
            {
                m_DrawingLayer = new CanvasDrawingLayer(this);

                var drawingCanvas = (Canvas) m_DrawingLayer;

                drawingCanvas.SetBinding(WidthProperty, new Binding("ActualWidth") {Source = this});
                drawingCanvas.SetBinding(HeightProperty, new Binding("ActualHeight") {Source = this});

                Panel.SetZIndex(drawingCanvas, DRAWING_LAYER_ZINDEX);

                // The drawing layer goes directly after the background grid, so it must be created
                // only after AddBackgroundControls has run. Otherwise IndexOf returns -1 and the
                // layer is inserted at 0.
                Children.Insert(Children.IndexOf(m_BackgroundImageGrid) + 1, drawingCanvas);
            }

            return m_DrawingLayer;
        }

        /// <summary>
        /// Detaches the events.
        /// </summary>
        public void DetachEvents()
        {
            return;
        }

        /// <summary>
        /// Gets the frame (original XA or processed)
        /// for the currently played image
        /// </summary>
        /// <param name="loadOriginalXAFrame">Should retrieve the original XA frame for corresponding image set, or the frame
        /// in appropriate <see cref="ImageSet"/>. True for original frame; false for frame from image set.</param>
        /// <param name="frameNumber">Optional frame number; ignored if equal to -1.</param>
        /// <returns> <see cref="IImageFrame"/> </returns>
        public IImageFrame GetFrame(bool loadOriginalXAFrame, int frameNumber = -1)
        {
            int frameIndex;

            // Frame numbers are 1-based; -1 means the current FrameNumber is used.
            if (frameNumber != -1)
            {
                frameIndex = frameNumber - 1;
            }
            else
            {
                frameIndex = FrameNumber - 1;
            }

            if (loadOriginalXAFrame)
            {
                return ImageSetManager.Instance.GetFrameForImageSet(ImageSetId, frameIndex);
            }
            else
            {
                var imageSet = ImageSetManager.Instance.GetImageSet(ImageSetId, false);
                return imageSet.Frames[frameIndex];
            }
        }

        /// <summary>
        /// The translate point to image.
        /// </summary>
        /// <param name="inputPoint"> The input point. </param>
        /// <returns> The <see cref="System.Drawing.PointF"/> . </returns>
        public System.Drawing.PointF TranslatePointToImage(Point inputPoint)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return ViewportToImageCoordinatesTranslator.TranslatePointFromParent
                (inputPoint, imageAnchorPosition, imageCanvasSize, actualImageSize);
        }

        /// <summary>
        /// The translate point to image, bounded by the image.
        /// </summary>
        /// <param name="inputPoint"> The input point. </param>
        /// <returns> The <see cref="System.Drawing.PointF"/> . </returns>
        public System.Drawing.PointF TranslateBoundedPointToImage(Point inputPoint)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return ViewportToImageCoordinatesTranslator.TranslateBoundedPointFromParent
                (inputPoint, imageAnchorPosition, imageCanvasSize, actualImageSize);
        }

        /// <summary>
        /// Translate point from image.
        /// </summary>
        /// <param name="inputPoint"> The input point. </param>
        /// <returns> The <see cref="Point"/> . </returns>
        public Point TranslatePointFromImage(System.Drawing.PointF inputPoint)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return ViewportToImageCoordinatesTranslator.TranslatePointToParent
                (inputPoint, imageAnchorPosition, imageCanvasSize, actualImageSize);
        }

        /// <summary>
        /// The translate points to image.
        /// </summary>
        /// <param name="inputPoints"> The input points. </param>
        /// <returns> The translated points. </returns>
        public List<System.Drawing.PointF> TranslatePointsToImage(List<Point> inputPoints)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return inputPoints.ConvertAll(inputPoint =>
                ViewportToImageCoordinatesTranslator.TranslatePointFromParent
                    (inputPoint, imageAnchorPosition, imageCanvasSize, actualImageSize));
        }

        /// <summary>
        /// The translate bounded points to image.
        /// </summary>
        /// <param name="inputPoints"> The input points. </param>
        /// <returns> The translated points. </returns>
        public List<System.Drawing.PointF> TranslateBoundedPointsToImage(List<Point> inputPoints)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return inputPoints.ConvertAll(inputPoint =>
                ViewportToImageCoordinatesTranslator.TranslateBoundedPointFromParent
                    (inputPoint, imageAnchorPosition, imageCanvasSize, actualImageSize));
        }

        /// <summary>
        /// The translate points from image.
        /// </summary>
        /// <param name="inputPoints"> The input points. </param>
        /// <returns> The translated points. </returns>
        public List<Point> TranslatePointsFromImage(IReadOnlyList<System.Drawing.PointF> inputPoints)
        {
            var imageAnchorPosition = ImageAnchorPosition;
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return inputPoints.ConvertAll<System.Drawing.PointF, Point>(inputPoint =>
                ViewportToImageCoordinatesTranslator.TranslatePointToParent
                    (inputPoint, imageAnchorPosition, imageCanvasSize, actualImageSize));
        }

        /// <summary>
        /// The get scaled diameter.
        /// </summary>
        /// <param name="diameter"> The diameter. </param>
        /// <returns> The <see cref="double"/> . </returns>
        public double GetScaledDiameter(double diameter)
        {
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return diameter * ViewportToImageCoordinatesTranslator.GetScaleRatio(imageCanvasSize, actualImageSize);
        }

        /// <summary>
        /// Gets the scale ratio of width pixel.
        /// </summary>
        /// <returns> The <see cref="double"/> . </returns>
        public double GetXScaleRatio()
        {
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return ViewportToImageCoordinatesTranslator.GetXScaleRatio(imageCanvasSize, actualImageSize);
        }

        /// <summary>
        /// Gets the scale ratio of height pixel.
        /// </summary>
        /// <returns> The <see cref="double"/> . </returns>
        public double GetYScaleRatio()
        {
            var imageCanvasSize = new Size(ViewportImageWidth, ViewportImageHeight);
            var actualImageSize = new Size(ImageWidth, ImageHeight);

            return ViewportToImageCoordinatesTranslator.GetYScaleRatio(imageCanvasSize, actualImageSize);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Prepare for snapshot.
        /// </summary>
        protected override void PrepareForSnapshot()
        {
            if (FindName(NAVIGATION_CONTROL_NAME) is Grid navControl)
            {
                navControl.Visibility = Visibility.Collapsed;
            }

            // The snapshot is cropped to the part of the zoomed image that is visible within the
            // control.
            CropRectangle = Rect.Intersect(new Rect(0, 0, ActualWidth, ActualHeight),
                                           new Rect(ImageAnchorPosition.X, ImageAnchorPosition.Y,
                                                    ViewportImageWidth, ViewportImageHeight));

            // Forces layout so the collapsed navigation controls are gone before capture.
            UpdateLayout();
        }

        /// <summary>
        /// The after snapshot.
        /// </summary>
        protected override void AfterSnapshot()
        {
            if (FindName(NAVIGATION_CONTROL_NAME) is Grid navControl)
            {
                navControl.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Saves the state, or restores it.
        /// </summary>
        /// <param name="restore"> Should restore from state? </param>
        /// <param name="state"> The state. </param>
        public void SaveState(bool restore = false, double[] state = null)
        {
            if (restore)
            {
                // A state array that is null or not of length 6 is ignored, and the previously
                // saved state is restored instead. If nothing was ever saved, this throws.
                if (state != null && state.Length == 6)
                {
                    m_StateParameters = state;
                }

                if (m_TranslateTransform != null)
                {
                    m_TranslateTransform.X = m_StateParameters[0];
                    m_TranslateTransform.Y = m_StateParameters[1];
                }

                if (m_ScaleTransform != null)
                {
                    m_ScaleTransform.CenterX = m_StateParameters[2];
                    m_ScaleTransform.CenterY = m_StateParameters[3];
                    m_ScaleTransform.ScaleX = m_StateParameters[4];
                    m_ScaleTransform.ScaleY = m_StateParameters[5];
                }

                UpdateTransformationInfo();
            }
            else
            {
                m_StateParameters = GetState();
            }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <returns> The state. </returns>
        public double[] GetState()
        {
            // The order is translate X, translate Y, scale centre X, scale centre Y, scale X,
            // scale Y. Missing transforms leave zeros.
            var state = new double[6];

            if (m_TranslateTransform != null)
            {
                state[0] = m_TranslateTransform.X;
                state[1] = m_TranslateTransform.Y;
            }

            if (m_ScaleTransform != null)
            {
                state[2] = m_ScaleTransform.CenterX;
                state[3] = m_ScaleTransform.CenterY;
                state[4] = m_ScaleTransform.ScaleX;
                state[5] = m_ScaleTransform.ScaleY;
            }

            return state;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds the background controls.
        /// </summary>
        private void AddBackgroundControls()
        {
            m_BackgroundControlsAdded = true;

            m_BackgroundImageGrid = new Grid {Background = Brushes.Black};
            Panel.SetZIndex(m_BackgroundImageGrid, BACKGROUND_IMAGE_GRID_ZINDEX);
            m_BackgroundImageGrid.SetBinding(WidthProperty, new Binding("ActualWidth") {Source = this});
            m_BackgroundImageGrid.SetBinding(HeightProperty, new Binding("ActualHeight") {Source = this});

            m_BackgroundImageGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            m_BackgroundImageGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            m_BackgroundImageGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});

            m_ScaleTransform = new ScaleTransform(1, 1);
            m_TranslateTransform = new TranslateTransform();
            m_OffsetTranslateTransform = new TranslateTransform();

            m_ContrastBrightnessEffect?.Clear();
            m_ContrastBrightnessEffect = new ContrastBrightnessEffect {Brightness = Brightness, Contrast = Contrast};

            m_BackgroundImage = new Image();
            // The order of the transforms matters. The offset is applied in unscaled image space,
            // then the zoom, then the pan. The overlay canvas below uses the same scale and
            // translate instances but no offset, so overlays follow zoom and pan but not
            // OffsetX/OffsetY.
            m_BackgroundImage.RenderTransform = new TransformGroup
            {
                Children = new TransformCollection {m_OffsetTranslateTransform, m_ScaleTransform, m_TranslateTransform}
            };
            m_BackgroundImage.Effect = m_ContrastBrightnessEffect;
            m_BackgroundImage.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
            m_BackgroundImage.SetBinding(WidthProperty, new Binding("ActualWidth") {Source = this});
            m_BackgroundImage.SetBinding(Image.SourceProperty, new Binding("BackgroundImage") {Source = this});
            Grid.SetColumn(m_BackgroundImage, 1);
            RenderOptions.SetBitmapScalingMode(m_BackgroundImage, ImageZoomMode);

            m_OverlayCanvas = new Canvas();
            m_OverlayCanvas.RenderTransform = new TransformGroup
            {
                Children = new TransformCollection {m_ScaleTransform, m_TranslateTransform}
            };
            m_OverlayCanvas.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
            m_OverlayCanvas.SetBinding(WidthProperty, new Binding("ActualWidth") {Source = m_BackgroundImage});
            m_OverlayCanvas.SetBinding(HeightProperty, new Binding("ActualHeight") {Source = m_BackgroundImage});
            Grid.SetColumn(m_OverlayCanvas, 1);
            RenderOptions.SetBitmapScalingMode(m_OverlayCanvas, ImageZoomMode);

            m_OverlayRectangle = new Rectangle
            {
                Stroke = new SolidColorBrush(Colors.White) {Opacity = 0.2},
                StrokeThickness = 1
            };
            m_OverlayRectangle.SetBinding(WidthProperty,
                                          new Binding {Path = new PropertyPath("ActualWidth"), Source = m_OverlayCanvas});
            m_OverlayRectangle.SetBinding(HeightProperty,
                                          new Binding {Path = new PropertyPath("ActualHeight"), Source = m_OverlayCanvas});
            m_OverlayRectangle.SetBinding(RenderTransformProperty,
                                          new Binding {Path = new PropertyPath("RenderTransform"), Source = m_OverlayCanvas});
            Grid.SetColumn(m_OverlayRectangle, 1);

            m_BackgroundRectangle = new Rectangle
            {
                Fill = new SolidColorBrush(Colors.LightBlue) {Opacity = 0.2}
            };
            m_BackgroundRectangle.SetBinding(WidthProperty,
                                             new Binding {Path = new PropertyPath("ActualWidth"), Source = m_OverlayCanvas});
            m_BackgroundRectangle.SetBinding(HeightProperty,
                                             new Binding {Path = new PropertyPath("ActualHeight"), Source = m_OverlayCanvas});
            m_BackgroundRectangle.SetBinding(RenderTransformProperty,
                                             new Binding {Path = new PropertyPath("RenderTransform"), Source = m_OverlayCanvas});
            Grid.SetColumn(m_BackgroundRectangle, 1);

            m_BackgroundImageGrid.Children.Add(m_BackgroundRectangle);
            m_BackgroundImageGrid.Children.Add(m_BackgroundImage);
            m_BackgroundImageGrid.Children.Add(m_OverlayRectangle);
            m_BackgroundImageGrid.Children.Add(m_OverlayCanvas);

            m_BackgroundImageGrid.SizeChanged += ViewportCanvasSizeChangedEventHandler;

            Children.Insert(0, m_BackgroundImageGrid);

            SetHighlightAreaGeometry();

            m_MagnifyingGlass = new MagnifyingGlass
            {
                DefaultWidth = 150,
                DefaultHeight = 150,
                Width = 150,
                Height = 150,
                ZoomFactor = 0.5,
                BorderBrush = Brushes.DarkGray,
                Visibility = IsMagnifyingGlassEnabled ? Visibility.Visible : Visibility.Hidden
            };
            // A very high z-index keeps the magnifier above the drawing layer and overlays.
            Panel.SetZIndex(m_MagnifyingGlass, 999999);
            MagnifyingGlassController.SetMagnifier(this, m_MagnifyingGlass);

            UpdateLayout();
            // This restores a TransformationInfo that was bound before the controls existed.
            ApplyTransformationInfo();
            UpdateOffsetTranslateTransform();

            m_BackgroundImage.SizeChanged += (sender, args) =>
            {
                if (m_TranslateTransform == null)
                {
                    return;
                }

                var sizeChanged = args.PreviousSize.Width > 0 && args.PreviousSize.Height > 0 &&
                                  args.NewSize.Width > 0 && args.NewSize.Height > 0 &&
                                  !args.PreviousSize.Equals(args.NewSize);

                if (sizeChanged)
                {
                    // A resize of the image element rescales the pan in proportion, so the same
                    // image point stays under the viewport centre. Example: width 400 to 800
                    // doubles X, so a pan of -50 becomes -100. The guard above skips the first
                    // layout pass, when the previous size is zero and the ratio would divide by
                    // zero.
                    m_TranslateTransform.X *= args.NewSize.Width / args.PreviousSize.Width;
                    m_TranslateTransform.Y *= args.NewSize.Height / args.PreviousSize.Height;
                }

                UpdateLayout();
                UpdateOffsetTranslateTransform();

                // PanFinished is lowered around the update so TransformationChangedEventHandler
                // ignores the change it causes. Otherwise it would re-apply the transforms it was
                // just computed from.
                if (sizeChanged)
                {
                    PanFinished = false;
                    UpdateTransformationInfo();
                    PanFinished = true;
                }
            };
        }

        /// <summary>
        /// Applies the pan factor.
        /// </summary>
        /// <param name="panFactor"> The pan factor. </param>
        /// <returns> The <see cref="bool"/> . </returns>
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
        /// Applies the transformation info.
        /// </summary>
        private void ApplyTransformationInfo()
        {
            if (m_ScaleTransform == null ||
                m_TranslateTransform == null ||
                m_OverlayCanvas == null)
            {
                return;
            }

            m_ScaleTransform.ScaleX = TransformationInfo.ZoomFactor;
            m_ScaleTransform.ScaleY = TransformationInfo.ZoomFactor;

            // This is the inverse of UpdateTransformationInfo. The pan factor is a fraction of the
            // zoomed image size, measured from the centred position. Example: canvas 400 wide at
            // zoom 2 gives an 800 wide image, so centring gives X = -200; a pan factor of 0.1 adds
            // 80, giving X = -120.
            m_TranslateTransform.X = (-(ViewportImageWidth - m_OverlayCanvas.ActualWidth) * 0.5) +
                                     (TransformationInfo.PanFactor.X * ViewportImageWidth);
            m_TranslateTransform.Y = (-(ViewportImageHeight - m_OverlayCanvas.ActualHeight) * 0.5) +
                                     (TransformationInfo.PanFactor.Y * ViewportImageHeight);
        }

        /// <summary>
        /// Applies the zoom factor
        /// </summary>
        /// <param name="zoomFactor"> The zoom factor. </param>
        /// <param name="position"> The position. </param>
        /// <returns> The <see cref="bool"/> . </returns>
        private bool ApplyZoomFactor(double zoomFactor, Point position)
        {
            // Zoom values outside the MinZoom..MaxZoom range are rejected rather than clamped, and
            // the method returns false. It also returns false before the background controls
            // exist.
            if (zoomFactor <= MaxZoom && zoomFactor >= MinZoom &&
                m_ScaleTransform != null && m_TranslateTransform != null)
            {
                ZoomFinished = false;

                // Correct Translate after scale change
                m_TranslateTransform.X -= position.X * (zoomFactor - m_ScaleTransform.ScaleX);
                m_TranslateTransform.Y -= position.Y * (zoomFactor - m_ScaleTransform.ScaleY);

                m_ScaleTransform.ScaleX = m_ScaleTransform.ScaleY = zoomFactor;

                // Once the zoomed image fits inside the control, panning no longer has a purpose,
                // so the pan is reset.
                if (ViewportImageWidth <= ActualWidth && ViewportImageHeight <= ActualHeight)
                {
                    ResetPan(); // Translate = {0} if grid is smaller than control itself.
                }

                UpdateTransformationInfo();
                m_DrawingLayer?.CallResizeHandlers();

                ZoomFinished = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the controls.
        /// </summary>
        private void LoadControls()
        {
            // Add the main background control
            AddBackgroundControls();
        }

        /// <summary>
        /// Resets the pan.
        /// </summary>
        private void ResetPan()
        {
            if (m_TranslateTransform != null && BackgroundImage != null)
            {
                m_TranslateTransform.X = m_TranslateTransform.Y = 0;
                TransformationInfo.PanFactor = new Point();
            }

            m_DrawingLayer?.CallResizeHandlers();
        }

        /// <summary>
        /// Sets outer area geometry.
        /// </summary>
        private void SetHighlightAreaGeometry()
        {
            // Example: a 400×300 control with OuterAreaSize 10 gives an inset of 30, so the inner
            // rectangle is (30,30,340,240). If the control is smaller than twice the inset, the
            // width goes negative and Rect throws.
            var min = Math.Min(ActualWidth, ActualHeight) * (OuterAreaSize / 100.0);

            m_OuterAreaHighlightRectangle = new Rect(min, min, ActualWidth - 2 * min, ActualHeight - 2 * min);
        }

        /// <summary>
        /// The show pan cursor.
        /// </summary>
        /// <param name="showPanCursor"> The show pan cursor. </param>
        /// <param name="isGrabbed"> The is grabbed. </param>
        private void ShowPanCursor(bool showPanCursor, bool isGrabbed = false)
        {
            if (CursorInPanArea)
            {
                if (isGrabbed)
                {
                    CursorsManager.SetCursor(CursorTypes.Grab);
                }
                else
                {
                    CursorsManager.SetCursor(CursorTypes.Pan);
                }
            }
        }

        /// <summary>
        /// Updates the offset translate transform
        /// </summary>
        private void UpdateOffsetTranslateTransform()
        {
            if (m_OffsetTranslateTransform != null &&
                BackgroundImage != null && m_BackgroundImage != null)
            {
                // OffsetX and OffsetY are in image source units and are converted to the element's
                // displayed size. Example: offset 10 on a 200 wide source shown 400 wide moves 20.
                m_OffsetTranslateTransform.X = (OffsetX / BackgroundImage.Width) * m_BackgroundImage.ActualWidth;
                m_OffsetTranslateTransform.Y = (OffsetY / BackgroundImage.Height) * m_BackgroundImage.ActualHeight;
            }
        }

        /// <summary>
        /// Updates the transformation info
        /// </summary>
        private void UpdateTransformationInfo()
        {
            if (m_OverlayCanvas == null)
            {
                return;
            }

            // The pan factor is the offset of the zoomed image centre from the unzoomed canvas
            // centre, divided by the zoomed size, so it stays the same across zoom levels. If the
            // image has zero size (no layout yet), the division yields NaN or infinity.
            var translatedPoint = new Point(
                m_TranslateTransform.X + ViewportImageWidth * 0.5,
                m_TranslateTransform.Y + ViewportImageHeight * 0.5);

            var halfOfViewportImage = new Point(m_OverlayCanvas.ActualWidth * 0.5, m_OverlayCanvas.ActualHeight * 0.5);

            var computedPanFactorToViewportImage = new Point(
                translatedPoint.X - halfOfViewportImage.X, translatedPoint.Y - halfOfViewportImage.Y);

            var computedPanFactorToScreen = new Point(
                computedPanFactorToViewportImage.X / ViewportImageWidth,
                computedPanFactorToViewportImage.Y / ViewportImageHeight);

            var eventArgs = new TransformationChangedEventArgs
            {
                PanFactor = computedPanFactorToScreen,
                ZoomFactor = m_ScaleTransform.ScaleX
            };

            // A new instance is assigned only when the values differ. This avoids a two-way
            // binding loop back into TransformationInfoChangedEventHandler.
            if (!TransformationInfo.Equals(eventArgs))
            {
                TransformationInfo = eventArgs;
            }
        }

        /// <summary>
        /// Handles <see cref="BackgroundImageProperty"/> change.
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void BackgroundImageChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            if ( eventArgs.NewValue is BitmapSource bitmapSource )
            {
                // Frames no wider than PIXEL_WIDTH_EMPTY_IMAGE count as empty, and
                // contrast/brightness dragging is disabled for them.
                m_IsBackgroundImagePresent = bitmapSource.Width > PIXEL_WIDTH_EMPTY_IMAGE;
            }

            //Add container to current Viewport
            if ( IsLoaded && !m_BackgroundControlsAdded )
            {
                LoadControls();
            }
        }

        /// <summary>
        /// The brightness changed event handler.
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void BrightnessChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            if (m_ContrastBrightnessEffect == null)
            {
                return;
            }

            m_ContrastBrightnessEffect.Brightness = Brightness;
        }

        /// <summary>
        /// The context menu on closed.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="routedEventArgs"> The routed event args. </param>
        private void ContextMenuOnClosed(object sender, RoutedEventArgs routedEventArgs)
        {
            IsContextMenuShown = false;
        }

        /// <summary>
        /// Handles <see cref="ContrastProperty"/> change.
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void ContrastChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            if (m_ContrastBrightnessEffect == null)
            {
                return;
            }

            m_ContrastBrightnessEffect.Contrast = Contrast;
        }

        /// <summary>
        /// The image render mode changed event handler.
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void ImageRenderModeChangedEventHandler(DependencyPropertyChangedEventArgs eventArgs)
        {
            if ( m_BackgroundImage != null )
            {
                RenderOptions.SetBitmapScalingMode(m_BackgroundImage, ImageZoomMode);
            }

            if ( m_OverlayCanvas != null )
            {
                RenderOptions.SetBitmapScalingMode(m_OverlayCanvas, ImageZoomMode);
            }

            // Layout is deferred so the new scaling mode is applied first.
            Dispatcher.BeginInvoke(new Action(UpdateLayout));
        }

        /// <summary>
        /// The is magnifying glass enabled value changed event handler.
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void IsMagnifyingGlassEnabledValueChangedEventHandler ( DependencyPropertyChangedEventArgs eventArgs )
        {
            if ( m_BackgroundImageGrid == null )
            {
                return;
            }

            if ((bool) eventArgs.NewValue)
            {
                m_MagnifyingGlass.Visibility = Visibility.Visible;

                if ( this.FindName( NAVIGATION_CONTROL_NAME ) is Grid navControl )
                {
                    navControl.Visibility = Visibility.Collapsed;
                }

                UpdateLayout();
            }
            else
            {
                m_MagnifyingGlass.Visibility = Visibility.Hidden;

                if ( this.FindName( NAVIGATION_CONTROL_NAME ) is Grid navControl )
                {
                    navControl.Visibility = Visibility.Visible;
                }

                UpdateLayout();
            }
        }

        /// <summary>
        /// The lock viewport actions changed event handler.
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void LockViewportActionsChangedEventHandler ( DependencyPropertyChangedEventArgs eventArgs )
        {
            if (!(eventArgs.NewValue is ViewportActionsLock actionsLock))
            {
                return;
            }

            m_DrawingLayer?.LockCursor(actionsLock == ViewportActionsLock.AnnotationDisallowingDrawing ||
                                       actionsLock == ViewportActionsLock.AllExceptMagnifier);
        }

        /// <summary>
        /// The offset property changed.
        /// </summary>
        /// <param name="dependencyPropertyChangedEventArgs"> The dependency property changed event args. </param>
        private void OffsetPropertyChanged ( DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs )
        {
            UpdateOffsetTranslateTransform();
        }

        /// <summary>
        /// The on claim focus changed handler.
        /// </summary>
        private void OnClaimFocusTriggered ( )
        {
            Focus();
        }

        /// <summary>
        /// The on is loading changed.
        /// </summary>
        /// <param name="dependencyPropertyChangedEventArgs"> The dependency property changed event args. </param>
        private void OnIsLoadingChanged ( DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs )
        {
            if (!( bool ) dependencyPropertyChangedEventArgs.NewValue)
            {
                Focus();
            }
        }

        /// <summary>
        /// The on preview mouse down handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="mouseButtonEventArgs"> The mouse button event args. </param>
        private void OnPreviewMouseDownEventHandler ( object sender, MouseButtonEventArgs mouseButtonEventArgs )
        {
            if ( Focusable )
            {
                Focus();
            }
        }

        /// <summary>
        /// Handles <see cref="PrepareSnapshotProperty"/> change.
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void PrepareSnapshotChangedEventHandler ( DependencyPropertyChangedEventArgs eventArgs )
        {
            if (m_OverlayRectangle == null)
            {
                return;
            }

            if ((bool)eventArgs.NewValue)
            {
                m_OverlayRectangle.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_OverlayRectangle.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Handles <see cref="TransformationInfo"/> change
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void TransformationInfoChangedEventHandler ( DependencyPropertyChangedEventArgs eventArgs )
        {
            // Changes raised while a pan or zoom is in progress come from this control itself. The
            // transforms already hold those values, so they are not applied again.
            if ( ! PanFinished || ! ZoomFinished )
            {
                return;
            }

            if (!eventArgs.NewValue.Equals(eventArgs.OldValue))
            {
                ApplyTransformationInfo();
                m_DrawingLayer?.CallResizeHandlers();
            }
        }

        /// <summary>
        /// The viewport canvas loaded event handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The e. </param>
        private void ViewportCanvasLoadedEventHandler ( object sender, EventArgs e )
        {
            if ( ! m_EventHandlersAttached )
            {
                m_EventHandlersAttached = true;
                MouseWheel += ViewportCanvasMouseWheelEventHandler;
                MouseRightButtonUp += ViewportCanvasMouseRightButtonUpEventHandler;
                MouseRightButtonDown += ViewportCanvasMouseRightButtonDownEventHandler;
                PreviewMouseMove += ViewportCanvasMouseMoveEventHandler;
                MouseEnter += ViewportCanvasOnMouseEnterEventHandler;
                PreviewMouseDown += OnPreviewMouseDownEventHandler;
                MouseLeave += ( o, args ) => { CursorsManager.SetCursor( CursorTypes.SystemArrow ); };

                PreviewKeyUp += ( o, args ) => m_DrawingLayer?.HandleKeyUp(args);
                PreviewKeyDown += ( o, args ) => m_DrawingLayer?.HandleKeyDown(args);
            }

            // Add the main background control
            if ( BackgroundImage != null && m_OverlayCanvas == null && ! m_BackgroundControlsAdded )
            {
                LoadControls();
            }
            else if ( m_BackgroundControlsAdded && m_ContrastBrightnessEffect == null )
            {
                // Unloading dropped the effect; a new one takes the current values.
                m_ContrastBrightnessEffect = new ContrastBrightnessEffect {Brightness = Brightness, Contrast = Contrast};
                m_BackgroundImage.Effect = m_ContrastBrightnessEffect;
            }
        }

        /// <summary>
        /// The viewport canvas mouse move event handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The e. </param>
        private void ViewportCanvasMouseMoveEventHandler ( object sender, MouseEventArgs e )
        {
            var position = e.GetPosition(this);

            // A capture started inside the inner area is a contrast/brightness drag, so pan-cursor
            // handling is skipped for it.
            var drawingControlShouldHandleDrag = IsMouseCaptured && !m_OuterAreaMouseCaptured;

            if (TransformationInfo.ZoomFactor > MinZoom)
            {
                if ( ! LockPan || IsMouseCaptured )
                {
                    if ( !drawingControlShouldHandleDrag )
                    {
                        if ( !IsMouseCaptured )
                        {
                            var drawingLayer = m_DrawingLayer as FrameworkElement;

                            var resizingInProgress = drawingLayer?.IsMouseOver == true &&
                                                     Mouse.LeftButton == MouseButtonState.Pressed;

                            var prePanStatus = CursorInPanArea;

                            // The pan area is the band outside the inner rectangle, which is inset
                            // by OuterAreaSize percent.
                            CursorInPanArea = !m_OuterAreaHighlightRectangle.Contains(position);

                            if (!resizingInProgress)
                            {
                                if (CursorInPanArea && !prePanStatus)
                                {
                                    ShowPanCursor(CursorInPanArea, false);
                                }
                                else if (!CursorInPanArea && prePanStatus)
                                {
                                    CursorsManager.SetCursor(CursorTypes.SystemArrow);
                                }
                            }

                            // The event is marked handled only in the pan band, so the drawing
                            // layer still receives moves over the image unless a resize drag is in
                            // progress.
                            e.Handled = CursorInPanArea && !resizingInProgress;
                        }
                        else
                        {
                            CursorInPanArea = true;

                            ShowPanCursor( CursorInPanArea, true );
                        }
                    }
                }
            }

            if (IsMouseCaptured )
            {
                // Focus is taken only when this instance and the clone state agree: neither is
                // cloned, or this is the active clone.
                if( !(!WindowManager.IsCloned(this) && WindowManager.IsCloneActive() ||
                      !WindowManager.IsCloneActive() && WindowManager.IsCloned(this)) )
                { 
                    Focus(); 
                }

                var offset = position - m_LastMousePosition;

                var panFactor = m_LastMousePosition - position;

                if ( m_OuterAreaMouseCaptured )
                {
                    ApplyPanFactor(new Point(panFactor.X, panFactor.Y));
                }
                else
                {
                    if (m_IsBackgroundImagePresent)
                    {
                        // A horizontal drag scales contrast relative to its current value.
                        // Example: contrast 50, step 5, 10 px to the right gives 50 + 50 × 0.02 ×
                        // 5 = 55. Because the change is proportional, a value of 0 can never move
                        // again.
                        var newContrast =
                            Contrast + Contrast * ( float ) ( offset.X / 500 ) * ( float ) ContrastBrightnessStep;

                        // A vertical drag changes brightness inversely: dragging down lowers it.
                        // Example: brightness 50, step 5, 10 px down gives 50 - 50 × 0.02 / 5 =
                        // 49.8.
                        var newBrightness =
                            Brightness + ( -1f * ( Brightness * ( float ) ( offset.Y / 500 ) ) /
                                           ( float ) ContrastBrightnessStep );

                        // This records that an adjustment happened, so the right-button release is
                        // marked handled and the context menu does not open after a drag.
                        if ( !newContrast.CompareTo( Contrast ).Equals( 0 ) ||
                             !newBrightness.CompareTo( Brightness ).Equals( 0 ) )
                        {
                            m_ContrastBrightnessChanged = true;
                        }

                        // The new values are clamped into the Min/Max property ranges, 0..100
                        // by default.
                        if ( newContrast >= MinContrast && newContrast <= MaxContrast )
                        {
                            Contrast = newContrast;
                        }
                        else if ( newContrast < MinContrast )
                        {
                            Contrast = ( float ) MinContrast;
                        }
                        else if ( newContrast > MaxContrast )
                        {
                            Contrast = ( float ) MaxContrast;
                        }

                        if ( newBrightness >= MinBrightness && newBrightness <= MaxBrightness )
                        {
                            Brightness = newBrightness;
                        }
                        else if ( newBrightness < MinBrightness )
                        {
                            Brightness = ( float ) MinBrightness;
                        }
                        else if ( newBrightness > MaxBrightness )
                        {
                            Brightness = ( float ) MaxBrightness;
                        }

                        if ( !offset.X.Equals( 0 ) || !offset.Y.Equals( 0 ) )
                        {
                            CursorsManager.SetCursor( CursorTypes.Adjust );
                        }
                    }
                }

                // The position is stored after each move, so every offset is an increment since
                // the last event and not since the button press.
                m_LastMousePosition = e.GetPosition(this);
            }
        }

        /// <summary>
        /// The viewport canvas mouse right button down event handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The e. </param>
        private void ViewportCanvasMouseRightButtonDownEventHandler ( object sender, MouseButtonEventArgs e )
        {
            m_ContrastBrightnessChanged = false;

            m_LastMousePosition = e.GetPosition(this);

            // A right press in the outer band while zoomed starts a pan. Otherwise, a locked
            // context menu swallows the press before capture.
            if ( TransformationInfo.ZoomFactor > MinZoom &&
                 !( m_OuterAreaHighlightRectangle.Contains( m_LastMousePosition ) ) )
            {
                m_OuterAreaMouseCaptured = true;
                CursorInPanArea = true;

                PanFinished = false;

                ShowPanCursor( CursorInPanArea, true );
            }
            else if (ContextMenuLocked)
            {
                e.Handled = true;

                return;
            }

            // The mouse is captured even when a pan starts. The release handler then decides
            // whether the context menu may open.
            CaptureMouse();

            IsContextMenuShown = true;

            // The handler is removed first, so each press leaves exactly one subscribed.
            ContextMenu.Closed -= ContextMenuOnClosed;
            ContextMenu.Closed += ContextMenuOnClosed;
        }

        /// <summary>
        /// The viewport canvas mouse right button up event handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The e. </param>
        private void ViewportCanvasMouseRightButtonUpEventHandler ( object sender, MouseButtonEventArgs e )
        {
            if ( IsMouseCaptured )
            {
                ReleaseMouseCapture();

                if ( m_ContrastBrightnessChanged || m_OuterAreaMouseCaptured )
                {
                    e.Handled = true;
                }

                m_OuterAreaMouseCaptured = false;
                PanFinished = true;
            }

            if (ContextMenuLocked)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The on viewport canvas mouse wheel event handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The e. </param>
        private void ViewportCanvasMouseWheelEventHandler ( object sender, MouseWheelEventArgs e )
        {
            if ( m_OverlayCanvas == null || m_ScaleTransform == null ||
                 Keyboard.Modifiers != ModifierKeys.None )
            {
                return;
            }

            Focus();

            // 120 is the common WHEEL_DELTA value of one wheel notch.
            var zoom = ZoomStep * e.Delta / 120d * ( ReverseZoomGesture ? -1 : 1 );

            var zoomFactor = TransformationInfo.ZoomFactor + zoom;

            // The zoom is clamped to the MinZoom..MaxZoom range.
            if (zoomFactor >= MaxZoom)
            {
                zoomFactor = MaxZoom;
            }
            else if (zoomFactor <= MinZoom)
            {
                zoomFactor = MinZoom;
            }

            // Rounding to two decimals prevents floating-point drift from accumulating, so the
            // zoom returns exactly to 1.
            ApplyZoomFactor( Math.Round( zoomFactor, 2 ), e.GetPosition( m_OverlayCanvas ) );
        }

        /// <summary>
        /// The viewport canvas on mouse enter event handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The e. </param>
        private void ViewportCanvasOnMouseEnterEventHandler ( object sender, MouseEventArgs e )
        {
            GC.Collect();

            var position = e.GetPosition(this);

            if ( !( m_OuterAreaHighlightRectangle.Contains( position ) ) &&
                 ( TransformationInfo.ZoomFactor > MinZoom ) && !LockPan )
            {
                CursorInPanArea = true;
                ShowPanCursor( CursorInPanArea, false );
            }
        }

        /// <summary>
        /// The viewport canvas size changed event handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="eventArgs"> The event args. </param>
        private void ViewportCanvasSizeChangedEventHandler ( object sender, SizeChangedEventArgs eventArgs )
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Render,
                                   new Action(
                                       delegate
                                       {
                                           SetHighlightAreaGeometry();
                                           m_DrawingLayer?.CallResizeHandlers();
                                       }));
        }

        /// <summary>
        /// The viewport canvas unloaded event handler.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The e. </param>
        private void ViewportCanvasUnloadedEventHandler ( object sender, RoutedEventArgs e )
        {
            var controller = MagnifyingGlassController.GetController(this);

            if (controller != null)
            {
                controller.Clear();
            }

            if (m_ContrastBrightnessEffect != null)
            {
                m_ContrastBrightnessEffect.Clear();
                // The effect is detached from the image; Loaded gives the image a new one.
                m_BackgroundImage.Effect = null;
                m_ContrastBrightnessEffect = null;
            }
        }

        /// <summary>
        /// The zoom factor changed eventhandler.
        /// </summary>
        /// <param name="eventArgs"> The event args. </param>
        private void ZoomFactorChangedEventhandler ( DependencyPropertyChangedEventArgs eventArgs )
        {
            if ( ! ZoomFinished )
            {
                return;
            }

            // Rounded to two decimals for the same reason as the wheel zoom. The pivot is the last
            // right-press or move position.
            ApplyZoomFactor( Math.Round( ( double ) eventArgs.NewValue, 2 ), m_LastMousePosition );
        }

        #endregion
    }
}
