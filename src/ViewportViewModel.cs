/*
 * Shows one frame of an image set in a viewport, picked by a 1-based space (slice) number and a
 * 1-based time (phase) number. The Guid constructor either builds the bitmap source at once and
 * runs InitializeViewport, or calls LoadFrames, which waits or asks the manager for frames on a
 * worker thread and then finishes the same initialization on the UI dispatcher. Every frame change
 * goes through SetCurrentFrame, which clamps the numbers and calls UpdateImage to push the frame
 * and the set's CalculatedLut into the RawDataBitmapSource. Control visibilities combine
 * configured values with whether an image set is present and with the frame counts, so setters
 * raise notifications for the properties derived from them. Looping runs on a DispatcherTimer,
 * thumbnail drops raise events that listeners can cancel, and Clear and Dispose tear everything
 * down.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZalnoVex.AnalysisApplication.ApplicationInformation;
using ZalnoVex.AnalysisApplication.ApplicationModulesInterface;
using ZalnoVex.AnalysisApplication.Common;
using ZalnoVex.AnalysisApplication.ImageSet;
using ZalnoVex.AnalysisApplication.ImageSet.Annotations;
using ZalnoVex.AnalysisApplication.Localization;
using ZalnoVex.AnalysisApplication.Messaging;
using ZalnoVex.AnalysisApplication.MVVM;
using ZalnoVex.AnalysisApplication.Settings;
using ZalnoVex.AnalysisApplication.UISnapshotTools;
using ZalnoVex.AnalysisApplication.Utilities;
using GongSolutions.Wpf.DragDrop;

#endregion

namespace ZalnoVex.AnalysisApplication.Viewing
{
  /// <summary>
  /// View model for a single viewport; also a drag-and-drop target for thumbnails. ImageSetId equal
  /// to Guid.Empty marks an empty viewport, and most derived properties check for it.
  /// </summary>
  public class ViewportViewModel : SnapshotViewModel, IViewportViewModel, IDropTarget
  {
    /// <summary>
    /// Key whose translation becomes the initial LoadingText in the Guid constructor.
    /// </summary>
    protected const NlsId DEFAULT_FILE_LOADING_TEXT_KEY = NlsId.ApplicationLoadingImageSetsFileSubtitle;
    private bool m_BorderVisible;
    private bool m_ClaimFocusTrigger;
    private Visibility m_ConfiguredContextMenuVisibility;
    private Visibility m_ConfiguredNavigationControlsVisibility;
    private Visibility m_ConfiguredSpaceControlsVisibility;
    private Visibility m_ConfiguredSpaceSliderVisibility;
    private Visibility m_ConfiguredTimeControlsVisibility;
    private Visibility m_ConfiguredTimeSliderVisibility;
    /// <summary>
    /// Current slice number, 1-based; changed only through SetCurrentFrame so it stays within
    /// 1..SpaceFramesCount once frames are known.
    /// </summary>
    private int m_SpaceFrameNumber = 1;
    private PropertyObserver<UserSettings> m_SettingsObserver;
    /// <summary>
    /// Set only by SetMiddleFrame; once true, SetInitialFrame and later SetMiddleFrame calls do
    /// nothing.
    /// </summary>
    private bool m_DefaultFrameNumberSet;
    /// <summary>
    /// Wrapper that renders the current frame; it must exist before SetImageSetData or
    /// UpdateLoadingFlags run, and Dispose disposes it.
    /// </summary>
    private RawDataBitmapSource m_ImageSource;
    /// <summary>
    /// Image set whose ChangedEvent is hooked to OnImageSetChangedEventHandler; it is unhooked in
    /// Dispose and before a replacement in the load callback.
    /// </summary>
    private IImageSet m_ImageSet;
    private Guid m_ImageSetId = Guid.Empty;
    private Visibility m_ProgressBarVisibility = Visibility.Collapsed;
    /// <summary>
    /// Slice count copied from the image set in InitializeViewportProperties; the SpaceFramesCount
    /// property reports it only while frames are present.
    /// </summary>
    private int m_SpaceFramesCount;
    /// <summary>
    /// Non-null exactly while a loop is running; PlayExecute treats its presence as the play/stop
    /// toggle.
    /// </summary>
    private DispatcherTimer m_FrameLoopTimer;
    private int m_TimeFrameNumber = 1;
    private float m_Brightness = 50.0f;
    /// <summary>
    /// Phase count copied from the image set in InitializeViewportProperties; the TimeFramesCount
    /// property reports it only while frames are present.
    /// </summary>
    private int m_TimeFramesCount;
    private bool m_IsActive;
    private bool m_IsLooping;
    private int m_TimerIntervalMilliseconds;
    protected Thread m_LoadingThread;
    /// <summary>
    /// Own copy of the image set's frame list made in SetImageSetData; the frame counts and the
    /// loop tick treat a null or empty list as no frames.
    /// </summary>
    protected List<IImageFrame> m_Frames;
    private Visibility m_ViewportControlsVisibility;
    /// <summary>
    /// Read by ShowFixedOverlay, which raises the change notification itself because the setter is
    /// private.
    /// </summary>
    public bool FixedOverlayVisible { get; private set; } = true;
    private bool m_RelativeOverlayVisible;
    private bool m_LockOverlays;
    /// <summary>
    /// When not null, Drop refuses image sets from any other examination.
    /// </summary>
    private readonly string m_ExaminationId;
    private float m_Contrast = 50.0f;
    private bool m_PrepareSnapshot;
    private object m_AttachedMenuItems;
    private string m_LoadingText;
    private bool m_RelativeOverlayVisibleEnabled;
    private bool m_LockRelativeOverlaysEnabled;
    private bool m_ClearViewportEnabled = true;
    private ICommand m_ClearAllViewportsCommand;
    private bool m_AttachElement;
    private object m_Tag;
    private bool m_IsAnnotation;
    private bool m_ObjectsVisible;
    /// <summary>
    /// Records that the fixed overlay was hidden through the context menu, so
    /// ShowFixedOverlay(true) from elsewhere cannot show it again until the menu does.
    /// </summary>
    private bool m_FixedOverlayHiddenByMenu;
    private bool m_IsContextMenuShown;
    private object m_ViewportUtilityButtonsPanel;
    private object m_ResultsOverlay;
    private static BitmapImage m_DefaultImage;
    private LoopDirection m_LoopDirection;
    private bool m_IsViewportFocused;
    /// <summary>
    /// Per-frame image offsets indexed by FrameIndex; ImageOffsetX and ImageOffsetY fall back to 0
    /// past its end.
    /// </summary>
    private List<FrameOffsetInfo> m_FramesOffsetInfo;
    private bool m_FrameSpinnerEnabled;
    private bool m_IsMagnifyingGlassEnabled;
    /// <summary>
    /// Pan and zoom start as finished.
    /// </summary>
    private bool m_PanFinished = true;
    private bool m_ZoomFinished = true;
    /// <summary>
    /// Holds zoom factor and pan; ZoomFactor reads from it and replaces it with a new instance on
    /// every change.
    /// </summary>
    private TransformationChangedEventArgs m_TransformationInfo = new TransformationChangedEventArgs();
    private ICommand m_VideoExportCommand;
    private ICommand m_VideoExportAsCommand;
    private bool m_ViewportControlsEnabled;

    /// <summary>
    /// Opens an existing image set. GetImageSet returning null leaves the viewport empty, without
    /// commands, and with the default snapshot settings.
    /// </summary>
    public ViewportViewModel(Guid imageSetId)
    {
      this.ViewportLoaded = false;
      this.LoadingText = DEFAULT_FILE_LOADING_TEXT_KEY.GetTranslation();
      this.RelativeOverlayVisibleEnabled = true;
      this.LockRelativeOverlaysEnabled = true;
      this.FrameSpinnerEnabled = true;
      this.RelativeOverlayVisible = true;
      IImageSet imageSet = ImageSetManager.Instance.GetImageSet(imageSetId, true);
      if (imageSet == null)
        return;
      this.ImageSetId = imageSetId;
      this.m_ExaminationId = imageSet.ExaminationID;
      // && binds tighter than ||, so a background load happens when the set is loading, has no
      // frame list, or has frames whose last one lacks raw data; an empty frame list goes down the
      // immediate path.
      if (imageSet.IsLoading || imageSet.Frames == null || imageSet.Frames.Count > 0 && !imageSet.Frames[imageSet.Frames.Count - 1].IsRawDataAvailable)
      {
        this.LoadFrames(imageSet);
      }
      else
      {
        // Immediate path: the frame numbers are still 1 here, so the first frame (index 0) seeds
        // the bitmap source, which InitializeViewport needs before SetImageSetData calls
        // SetImageFrame on it.
        this.m_ImageSet = imageSet;
        this.m_ImageSet.ChangedEvent += new EventHandler(this.OnImageSetChangedEventHandler);
        IImageFrame imageFrame = this.GetCurrentImageFrame(imageSet, this.SpaceFrameNumber, this.TimeFrameNumber);
        this.m_ImageSource = new RawDataBitmapSource(imageFrame, imageSet.CalculatedLut);
        this.InitializeViewport(imageSet);
      }
      // Created on both paths, so Escape and the phase and slice commands exist even while frames
      // are still loading.
      this.EscapeCommand = new RelayCommand(new Action(this.HideMagnifyingGlass));
      this.NextPhaseCommand = new RelayCommand(() => this.SkipFrameExecute(SkipFrameActions.NextFrameInTime), () => this.CanSkipFrameExecute(SkipFrameActions.NextFrameInTime));
      this.PreviousPhaseCommand = new RelayCommand(() => this.SkipFrameExecute(SkipFrameActions.PreviousFrameInTime), () => this.CanSkipFrameExecute(SkipFrameActions.PreviousFrameInTime));
      this.NextSliceCommand = new RelayCommand(() => this.SkipFrameExecute(SkipFrameActions.NextFrameInSpace), () => this.CanSkipFrameExecute(SkipFrameActions.NextFrameInSpace));
      this.PreviousSliceCommand = new RelayCommand(() => this.SkipFrameExecute(SkipFrameActions.PreviousFrameInSpace), () => this.CanSkipFrameExecute(SkipFrameActions.PreviousFrameInSpace));
      // Snapshots of this viewport are 512 by 512 and named with this prefix.
      this.SnapshotHeight = 512.0;
      this.SnapshotWidth = 512.0;
      this.SnapshotPrefixName = "VIEW";
    }

    /// <summary>
    /// Creates a viewport with no image set, tied to an examination so that later drops are
    /// filtered by it; no commands are created here.
    /// </summary>
    public ViewportViewModel(string examinationId)
    {
      this.ViewportLoaded = false;
      this.m_ExaminationId = examinationId;
      this.RaisePropertyChanged(nameof (ViewportControlsVisibility));
    }

    /// <summary>
    /// Plain notifying property; the setter raises its change notification even when the value is
    /// unchanged.
    /// </summary>
    public bool AttachElement
    {
      get
      {
        return this.m_AttachElement;
      }
      set
      {
        this.m_AttachElement = value;
        this.RaisePropertyChanged(nameof(AttachElement));
      }
    }

    /// <summary>
    /// Reference comparison: assigning the same object raises nothing.
    /// </summary>
    public object AttachedMenuItems
    {
      get
      {
        return this.m_AttachedMenuItems;
      }
      set
      {
        if (this.m_AttachedMenuItems == value)
          return;
        this.m_AttachedMenuItems = value;
        this.RaisePropertyChanged(nameof(AttachedMenuItems));
      }
    }

    public bool BorderVisible
    {
      get
      {
        return this.m_BorderVisible;
      }
      set
      {
        this.m_BorderVisible = value;
        this.RaisePropertyChanged(nameof (BorderVisible));
      }
    }

    public float Brightness
    {
      get
      {
        return this.m_Brightness;
      }
      set
      {
        this.m_Brightness = value;
        this.RaisePropertyChanged(nameof (Brightness));
      }
    }

    public RelayCommand ChangeLoopDirectionCommand { get; private set; }

    /// <summary>
    /// Only a change of value is notified; SkipFrameExecute flips this flag on each step so that
    /// every step reaches the view.
    /// </summary>
    public bool ClaimFocusTrigger
    {
      get
      {
        return this.m_ClaimFocusTrigger;
      }
      set
      {
        if (value == this.m_ClaimFocusTrigger)
          return;
        this.m_ClaimFocusTrigger = value;
        this.RaisePropertyChanged(nameof(ClaimFocusTrigger));
      }
    }

    /// <summary>
    /// Stores the visibility that was asked for; the effective ContextMenuVisibility also depends
    /// on the image set and the viewport controls, so both are raised.
    /// </summary>
    public Visibility ConfiguredContextMenuVisibility
    {
      get
      {
        return this.m_ConfiguredContextMenuVisibility;
      }
      set
      {
        if (value == this.m_ConfiguredContextMenuVisibility)
          return;
        this.m_ConfiguredContextMenuVisibility = value;
        this.RaisePropertyChanged(nameof(ConfiguredContextMenuVisibility));
        this.RaisePropertyChanged(nameof(ContextMenuVisibility));
      }
    }

    /// <summary>
    /// Navigation visibility gates the space and time controls, so their derived values are raised
    /// as well.
    /// </summary>
    public Visibility ConfiguredNavigationControlsVisibility
    {
      get
      {
        return this.m_ConfiguredNavigationControlsVisibility;
      }
      set
      {
        if (value == this.m_ConfiguredNavigationControlsVisibility)
          return;
        this.m_ConfiguredNavigationControlsVisibility = value;
        this.RaisePropertyChanged(nameof (ConfiguredNavigationControlsVisibility));
        this.RaisePropertyChanged(nameof (NavigationControlsVisibility));
        this.RaisePropertyChanged(nameof (SpaceControlsVisibility));
        this.RaisePropertyChanged(nameof (TimeControlsVisibility));
      }
    }

    public Visibility ConfiguredSpaceControlsVisibility
    {
      get
      {
        return this.m_ConfiguredSpaceControlsVisibility;
      }
      set
      {
        if (value == this.m_ConfiguredSpaceControlsVisibility)
          return;
        this.m_ConfiguredSpaceControlsVisibility = value;
        this.RaisePropertyChanged(nameof (ConfiguredSpaceControlsVisibility));
        this.RaisePropertyChanged(nameof (SpaceControlsVisibility));
      }
    }

    public Visibility ConfiguredSpaceSliderVisibility
    {
      get
      {
        return this.m_ConfiguredSpaceSliderVisibility;
      }
      set
      {
        if (value == this.m_ConfiguredSpaceSliderVisibility)
          return;
        this.m_ConfiguredSpaceSliderVisibility = value;
        this.RaisePropertyChanged(nameof (ConfiguredSpaceSliderVisibility));
        this.RaisePropertyChanged(nameof (SpaceSliderVisibility));
      }
    }

    public Visibility ConfiguredTimeControlsVisibility
    {
      get
      {
        return this.m_ConfiguredTimeControlsVisibility;
      }
      set
      {
        if (value == this.m_ConfiguredTimeControlsVisibility)
          return;
        this.m_ConfiguredTimeControlsVisibility = value;
        this.RaisePropertyChanged(nameof (ConfiguredTimeControlsVisibility));
        this.RaisePropertyChanged(nameof (TimeControlsVisibility));
      }
    }

    public Visibility ConfiguredTimeSliderVisibility
    {
      get
      {
        return this.m_ConfiguredTimeSliderVisibility;
      }
      set
      {
        if (value == this.m_ConfiguredTimeSliderVisibility)
          return;
        this.m_ConfiguredTimeSliderVisibility = value;
        this.RaisePropertyChanged(nameof (ConfiguredTimeSliderVisibility));
        this.RaisePropertyChanged(nameof (TimeSliderVisibility));
      }
    }

    public ICommand ClearAllViewportsCommand
    {
      get
      {
        return this.m_ClearAllViewportsCommand;
      }
      set
      {
        if (value == this.m_ClearAllViewportsCommand)
          return;
        this.m_ClearAllViewportsCommand = value;
        this.RaisePropertyChanged(nameof(ClearAllViewportsCommand));
      }
    }

    public bool ClearViewportEnabled
    {
      get
      {
        return this.m_ClearViewportEnabled;
      }
      set
      {
        if (value == this.m_ClearViewportEnabled)
          return;
        this.m_ClearViewportEnabled = value;
        this.RaisePropertyChanged(nameof (ClearViewportEnabled));
      }
    }

    public RelayCommand<ContextMenuActions> ContextMenuItemCommand { get; private set; }

    /// <summary>
    /// Visible only when configured visible, an image set is present and the viewport controls are
    /// visible. The setter writes the configured value, so reading back can still give Collapsed.
    /// </summary>
    public Visibility ContextMenuVisibility
    {
      get
      {
        return this.m_ConfiguredContextMenuVisibility == Visibility.Visible && this.ImageSetId != Guid.Empty && this.ViewportControlsVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
      }
      set
      {
        this.ConfiguredContextMenuVisibility = value;
      }
    }

    public float Contrast
    {
      get
      {
        return this.m_Contrast;
      }
      set
      {
        this.m_Contrast = value;
        this.RaisePropertyChanged(nameof (Contrast));
      }
    }

    public double ContrastBrightnessStep => 1.0;

    public ContrastBrightnessViewModel ContrastBrightnessWindow { get; private set; }

    /// <summary>
    /// Blank image created on first use and then shared by every instance.
    /// </summary>
    public static BitmapImage DefaultImage => ViewportViewModel.m_DefaultImage ?? (ViewportViewModel.m_DefaultImage = ImageUtils.BlankBitmapImage);

    public RelayCommand EscapeCommand { get; set; }

    public RelayCommand FocusCommand { get; private set; }

    /// <summary>
    /// Frames are stored space-major: with 20 phases, slice 3 and phase 5 give (3-1)*20 + (5-1) =
    /// 44. With no frames TimeFramesCount is 0, so the result is just TimeFrameNumber - 1.
    /// </summary>
    public int FrameIndex => (this.SpaceFrameNumber - 1) * this.TimeFramesCount + (this.TimeFrameNumber - 1);

    /// <summary>
    /// Changing the offset list changes both offsets for the current frame, so those are raised
    /// instead of this property.
    /// </summary>
    public List<FrameOffsetInfo> FramesOffsetInfo
    {
      get
      {
        return this.m_FramesOffsetInfo;
      }
      set
      {
        this.m_FramesOffsetInfo = value;
        this.RaisePropertyChanged(nameof (ImageOffsetX));
        this.RaisePropertyChanged(nameof (ImageOffsetY));
      }
    }

    public bool FrameSpinnerEnabled
    {
      get
      {
        return this.m_FrameSpinnerEnabled;
      }
      set
      {
        if (this.m_FrameSpinnerEnabled == value)
          return;
        this.m_FrameSpinnerEnabled = value;
        this.RaisePropertyChanged(nameof (FrameSpinnerEnabled));
      }
    }

    /// <summary>
    /// Null while no bitmap source exists or the viewport is empty.
    /// </summary>
    public BitmapSource Image => this.m_ImageSource != null && this.ImageSetId != Guid.Empty ? this.m_ImageSource.BitmapSource : null;

    /// <summary>
    /// An index at or beyond the end of the offset list, or no list at all, gives 0.
    /// </summary>
    public double ImageOffsetX => this.m_FramesOffsetInfo != null && this.m_FramesOffsetInfo.Count > this.FrameIndex ? this.m_FramesOffsetInfo[this.FrameIndex].OffsetX : 0.0;

    public double ImageOffsetY => this.m_FramesOffsetInfo != null && this.m_FramesOffsetInfo.Count > this.FrameIndex ? this.m_FramesOffsetInfo[this.FrameIndex].OffsetY : 0.0;

    /// <summary>
    /// Also stored in the base class; every assignment raises the visibility properties that test
    /// for Guid.Empty, whether or not the value changed.
    /// </summary>
    public Guid ImageSetId
    {
      get
      {
        return this.m_ImageSetId;
      }
      set
      {
        this.m_ImageSetId = value;
        base.ImageSetId = this.m_ImageSetId;
        this.RaisePropertyChanged(nameof (ImageSetId));
        this.RaisePropertyChanged(nameof (NavigationControlsVisibility));
        this.RaisePropertyChanged(nameof (SpaceControlsVisibility));
        this.RaisePropertyChanged(nameof (TimeControlsVisibility));
        this.RaisePropertyChanged(nameof (ViewportControlsVisibility));
      }
    }

    /// <summary>
    /// Follows the user's smooth-zoom setting; the settings observer raises this property when that
    /// setting changes.
    /// </summary>
    public BitmapScalingMode ImageZoomMode => !SettingsUtils.UserSettings.UseSmoothZoomMethod ? BitmapScalingMode.NearestNeighbor : BitmapScalingMode.HighQuality;

    public bool IsActive
    {
      get
      {
        return this.m_IsActive;
      }
      set
      {
        if (value == this.m_IsActive)
          return;
        this.m_IsActive = value;
        this.RaisePropertyChanged(nameof (IsActive));
      }
    }

    public bool IsAnnotation
    {
      get
      {
        return this.m_IsAnnotation;
      }
      set
      {
        this.m_IsAnnotation = value;
        this.RaisePropertyChanged(nameof (IsAnnotation));
      }
    }

    public bool IsContextMenuShown
    {
      get
      {
        return this.m_IsContextMenuShown;
      }
      // Raises ContextMenuVisibilityChanged instead of a property notification, on every
      // assignment.
      set
      {
        this.m_IsContextMenuShown = value;
        this.ContextMenuVisibilityChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public bool IsConverting { get; private set; }

    /// <summary>
    /// True for a viewport with no image set, including one that has been disposed.
    /// </summary>
    public bool IsEmpty => this.ImageSetId == Guid.Empty;

    [UsedImplicitly]
    private bool m_IsLoading;

    /// <summary>
    /// The setter raises nothing, so every caller raises "IsLoading" after setting it.
    /// </summary>
    public bool IsLoading
    {
      get => this.m_IsLoading;
      protected set => this.m_IsLoading = value;
    }

    public bool IsLooping
    {
      get
      {
        return this.m_IsLooping;
      }
      set
      {
        this.m_IsLooping = value;
        this.RaisePropertyChanged(nameof (IsLooping));
      }
    }

    public bool IsMagnifyingGlassEnabled
    {
      get
      {
        return this.m_IsMagnifyingGlassEnabled;
      }
      set
      {
        this.m_IsMagnifyingGlassEnabled = value;
        this.RaisePropertyChanged(nameof (IsMagnifyingGlassEnabled));
      }
    }

    public bool IsViewportFocused
    {
      get
      {
        return this.m_IsViewportFocused;
      }
      set
      {
        this.m_IsViewportFocused = value;
        this.RaisePropertyChanged(nameof (IsViewportFocused));
      }
    }

    public string LoadingText
    {
      get
      {
        return this.m_LoadingText;
      }
      set
      {
        this.m_LoadingText = value;
        this.RaisePropertyChanged(nameof (LoadingText));
      }
    }

    public bool LockRelativeOverlays
    {
      get
      {
        return this.m_LockOverlays;
      }
      set
      {
        this.m_LockOverlays = value;
        this.RaisePropertyChanged(nameof (LockRelativeOverlays));
      }
    }

    public bool LockRelativeOverlaysEnabled
    {
      get
      {
        return this.m_LockRelativeOverlaysEnabled;
      }
      set
      {
        this.m_LockRelativeOverlaysEnabled = value;
        this.RaisePropertyChanged(nameof (LockRelativeOverlaysEnabled));
      }
    }

    public LoopDirection LoopDirection
    {
      get
      {
        return this.m_LoopDirection;
      }
      // A direction with at most one frame along it is refused. A running loop is stopped before
      // switching, so Play must be pressed again.
      set
      {
        if (value == this.m_LoopDirection || !this.CanChangeLoopDirectionTo(value))
          return;
        this.StopAnimation();
        this.m_LoopDirection = value;
        this.RaisePropertyChanged(nameof (PlayButtonTooltip));
        this.RaisePropertyChanged(nameof (PlayButtonRotationAngle));
        this.RaisePropertyChanged(nameof (LoopDirection));
      }
    }

    public int MaxBrightness => 100;

    public int MaxContrast => 100;

    public double MaxZoom { get; set; }

    public int MinBrightness => 0;

    public int MinContrast => 0;

    public double MinZoom { get; set; }

    /// <summary>
    /// True only when an image set is shown, not loading, and its current frame is marked missing;
    /// a null image set gives a null frame and so Collapsed.
    /// </summary>
    public Visibility MissingImageTextVisibility
    {
      get
      {
        IImageFrame currentImageFrame = this.GetCurrentImageFrame(this.m_ImageSet, this.SpaceFrameNumber, this.TimeFrameNumber);
        return currentImageFrame != null && currentImageFrame.IsImageMissing && (!this.IsLoading && !this.IsEmpty) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Visible only when configured visible, an image set is present and the viewport controls are
    /// visible.
    /// </summary>
    public Visibility NavigationControlsVisibility
    {
      get
      {
        return this.m_ConfiguredNavigationControlsVisibility == Visibility.Visible && this.ImageSetId != Guid.Empty && this.ViewportControlsVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
      }
      set
      {
        this.ConfiguredNavigationControlsVisibility = value;
      }
    }

    public RelayCommand NextPhaseCommand { get; private set; }

    public RelayCommand NextSliceCommand { get; private set; }

    public bool ObjectsVisible
    {
      get
      {
        return this.m_ObjectsVisible;
      }
      set
      {
        this.m_ObjectsVisible = value;
        this.RaisePropertyChanged(nameof (ObjectsVisible));
      }
    }

    /// <summary>
    /// SnapshotMode is split between two bindings by SnapshotWithOverlays: this one reads None and
    /// ignores writes unless overlays are included; ViewportSnapshotMode is the reverse.
    /// </summary>
    public SnapshotMode OverlaySnapshotMode
    {
      get
      {
        return this.SnapshotWithOverlays ? this.SnapshotMode : SnapshotMode.None;
      }
      set
      {
        if (!this.SnapshotWithOverlays)
          return;
        this.SnapshotMode = value;
      }
    }

    public bool PanFinished
    {
      get
      {
        return this.m_PanFinished;
      }
      set
      {
        if (value == this.m_PanFinished)
          return;
        this.m_PanFinished = value;
        this.RaisePropertyChanged(nameof (PanFinished));
      }
    }

    /// <summary>
    /// 90 degrees while looping over slices, otherwise 0.
    /// </summary>
    public int PlayButtonRotationAngle => this.LoopDirection != LoopDirection.SpaceFrames ? 0 : 90;

    /// <summary>
    /// The text names the axis other than the current loop direction and uses its disabled variant
    /// when that axis has at most one frame or its controls are hidden.
    /// </summary>
    public string PlayButtonTooltip
    {
      get
      {
        if (this.LoopDirection != LoopDirection.SpaceFrames)
        {
          if (this.SpaceFramesCount <= 1 || this.SpaceControlsVisibility != Visibility.Visible)
            return NlsId.ViewportControls_LoopOverSliceDisabled.GetTranslation();
          return NlsId.ViewportControls_LoopOverSliceEnabled.GetTranslation();
        }
        if (this.TimeFramesCount <= 1 || this.TimeControlsVisibility != Visibility.Visible)
          return NlsId.ViewportControls_LoopOverTimeDisabled.GetTranslation();
        return NlsId.ViewportControls_LoopOverTimeEnabled.GetTranslation();
      }
    }

    public RelayCommand PlayCommand { get; private set; }

    /// <summary>
    /// While a snapshot is being prepared the configured context menu visibility is set to
    /// Collapsed; clearing the flag sets it to Visible.
    /// </summary>
    public bool PrepareSnapshot
    {
      get
      {
        return this.m_PrepareSnapshot;
      }
      set
      {
        this.m_PrepareSnapshot = value;
        this.ContextMenuVisibility = this.m_PrepareSnapshot ? Visibility.Collapsed : Visibility.Visible;
        this.RaisePropertyChanged(nameof (ContextMenuVisibility));
        this.RaisePropertyChanged(nameof (PrepareSnapshot));
      }
    }

    public RelayCommand PreviousPhaseCommand { get; private set; }

    public RelayCommand PreviousSliceCommand { get; private set; }

    public Visibility ProgressBarVisibility
    {
      get
      {
        return this.m_ProgressBarVisibility;
      }
      private set
      {
        this.m_ProgressBarVisibility = value;
        this.RaisePropertyChanged(nameof (ProgressBarVisibility));
      }
    }

    public bool RelativeOverlayVisible
    {
      get
      {
        return this.m_RelativeOverlayVisible;
      }
      set
      {
        this.m_RelativeOverlayVisible = value;
        this.RaisePropertyChanged(nameof (RelativeOverlayVisible));
      }
    }

    public bool RelativeOverlayVisibleEnabled
    {
      get
      {
        return this.m_RelativeOverlayVisibleEnabled;
      }
      set
      {
        this.m_RelativeOverlayVisibleEnabled = value;
        this.RaisePropertyChanged(nameof (RelativeOverlayVisibleEnabled));
      }
    }

    public object ResultsOverlay
    {
      get
      {
        return this.m_ResultsOverlay;
      }
      set
      {
        this.m_ResultsOverlay = value;
        this.RaisePropertyChanged(nameof (ResultsOverlay));
      }
    }

    public bool ReverseZoomGesture => SettingsUtils.UserSettings.ZoomInGesture != 0;

    public RelayCommand<SkipFrameActions> SkipFrameCommand { get; private set; }

    /// <summary>
    /// Forwards to the base class and raises whichever of OverlaySnapshotMode or
    /// ViewportSnapshotMode currently mirrors it.
    /// </summary>
    public SnapshotMode SnapshotMode
    {
      get
      {
        return base.SnapshotMode;
      }
      set
      {
        base.SnapshotMode = value;
        if (this.SnapshotWithOverlays)
          this.RaisePropertyChanged(nameof (OverlaySnapshotMode));
        else
          this.RaisePropertyChanged(nameof (ViewportSnapshotMode));
      }
    }

    public bool SnapshotWithOverlays { get; set; }

    /// <summary>
    /// Needs more than one slice as well as visible navigation and viewport controls; it reads the
    /// field, not the SpaceFramesCount property.
    /// </summary>
    public Visibility SpaceControlsVisibility
    {
      get
      {
        return this.m_ConfiguredSpaceControlsVisibility == Visibility.Visible && this.ImageSetId != Guid.Empty && (this.m_SpaceFramesCount > 1 && this.ViewportControlsVisibility == Visibility.Visible) && this.NavigationControlsVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
      }
      set
      {
        this.ConfiguredSpaceControlsVisibility = value;
      }
    }

    /// <summary>
    /// 0 while the viewport is empty or has no frame list, and then SetCurrentFrame does not clamp
    /// the upper bound.
    /// </summary>
    public int SpaceFramesCount
    {
      get
      {
        return this.ImageSetId != Guid.Empty && this.m_Frames != null && this.m_Frames.Count > 0 ? this.m_SpaceFramesCount : 0;
      }
    }

    public int SpaceFrameNumber
    {
      get
      {
        return this.m_SpaceFrameNumber;
      }
      // Goes through SetCurrentFrame with the current phase, so it is clamped, and ignored while
      // loading.
      set
      {
        this.SetCurrentFrame(this.m_TimeFrameNumber, value);
      }
    }

    public Visibility SpaceSliderVisibility
    {
      get
      {
        return this.ImageSetId != Guid.Empty && this.m_SpaceFramesCount > 1 && this.m_ConfiguredSpaceSliderVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
      }
      set
      {
        this.ConfiguredSpaceSliderVisibility = value;
      }
    }

    public object Tag
    {
      get
      {
        return this.m_Tag;
      }
      set
      {
        this.m_Tag = value;
        this.RaisePropertyChanged(nameof (Tag));
      }
    }

    /// <summary>
    /// Needs more than one phase as well as visible navigation and viewport controls; it reads the
    /// field, not the TimeFramesCount property.
    /// </summary>
    public Visibility TimeControlsVisibility
    {
      get
      {
        return this.m_ConfiguredTimeControlsVisibility == Visibility.Visible && this.ImageSetId != Guid.Empty && (this.m_TimeFramesCount > 1 && this.ViewportControlsVisibility == Visibility.Visible) && this.NavigationControlsVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
      }
      set
      {
        this.ConfiguredTimeControlsVisibility = value;
      }
    }

    /// <summary>
    /// 0 while the viewport is empty or has no frame list, and then SetCurrentFrame does not clamp
    /// the upper bound.
    /// </summary>
    public int TimeFramesCount
    {
      get
      {
        return this.ImageSetId == Guid.Empty || this.m_Frames == null || this.m_Frames.Count <= 0 ? 0 : this.m_TimeFramesCount;
      }
    }

    public int TimeFrameNumber
    {
      get
      {
        return this.m_TimeFrameNumber;
      }
      // Goes through SetCurrentFrame with the current slice, so it is clamped, and ignored while
      // loading.
      set
      {
        this.SetCurrentFrame(value, this.m_SpaceFrameNumber);
      }
    }

    public Visibility TimeSliderVisibility
    {
      get
      {
        return this.ImageSetId != Guid.Empty && this.m_TimeFramesCount > 1 && this.m_ConfiguredTimeSliderVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
      }
      set
      {
        this.ConfiguredTimeSliderVisibility = value;
      }
    }

    public LocalizedString Title { get; private set; }

    /// <summary>
    /// Compares references, so only a new instance raises notifications; ZoomFactor always supplies
    /// one.
    /// </summary>
    public TransformationChangedEventArgs TransformationInfo
    {
      get
      {
        return this.m_TransformationInfo;
      }
      set
      {
        if (value == this.m_TransformationInfo)
          return;
        this.m_TransformationInfo = value;
        this.RaisePropertyChanged(nameof (TransformationInfo));
        this.RaisePropertyChanged(nameof (ZoomInEnabled));
        this.RaisePropertyChanged(nameof (ZoomOutEnabled));
      }
    }

    public ICommand VideoExportCommand
    {
      get
      {
        return this.m_VideoExportCommand;
      }
      set
      {
        if (value == this.m_VideoExportCommand)
          return;
        this.m_VideoExportCommand = value;
        this.RaisePropertyChanged(nameof(VideoExportCommand));
      }
    }

    public ICommand VideoExportAsCommand
    {
      get
      {
        return this.m_VideoExportAsCommand;
      }
      set
      {
        if (value == this.m_VideoExportAsCommand)
          return;
        this.m_VideoExportAsCommand = value;
        this.RaisePropertyChanged(nameof(VideoExportAsCommand));
      }
    }

    public bool ViewportControlsEnabled
    {
      get
      {
        return this.m_ViewportControlsEnabled;
      }
      set
      {
        this.m_ViewportControlsEnabled = value;
        this.RaisePropertyChanged(nameof (ViewportControlsEnabled));
      }
    }

    /// <summary>
    /// Writes the configured navigation and context-menu visibilities too, so hiding the viewport
    /// controls also clears those settings.
    /// </summary>
    public Visibility ViewportControlsVisibility
    {
      get
      {
        return this.m_ViewportControlsVisibility;
      }
      set
      {
        this.m_ViewportControlsVisibility = value;
        this.ConfiguredNavigationControlsVisibility = value;
        this.ContextMenuVisibility = value;
        this.RaisePropertyChanged(nameof (ViewportControlsVisibility));
        this.RaisePropertyChanged(nameof (NavigationControlsVisibility));
        this.RaisePropertyChanged(nameof (SpaceControlsVisibility));
        this.RaisePropertyChanged(nameof (TimeControlsVisibility));
      }
    }

    public bool ViewportLoaded { get; private set; }

    /// <summary>
    /// Mirror of OverlaySnapshotMode: reads None and ignores writes while SnapshotWithOverlays is
    /// true.
    /// </summary>
    public SnapshotMode ViewportSnapshotMode
    {
      get
      {
        return this.SnapshotWithOverlays ? SnapshotMode.None : this.SnapshotMode;
      }
      set
      {
        if (this.SnapshotWithOverlays)
          return;
        this.SnapshotMode = value;
      }
    }

    public object ViewportUtilityButtonsPanel
    {
      get
      {
        return this.m_ViewportUtilityButtonsPanel;
      }
      set
      {
        this.m_ViewportUtilityButtonsPanel = value;
        this.RaisePropertyChanged(nameof (ViewportUtilityButtonsPanel));
      }
    }

    public double ZoomFactor
    {
      get
      {
        return this.TransformationInfo.ZoomFactor;
      }
      // The pan is kept except at exactly 1.0, where it is reset to the origin so an unzoomed
      // image is not left shifted; a new args instance lets the TransformationInfo setter notice
      // the change.
      set
      {
        if (value == this.ZoomFactor)
          return;
        Point point = this.TransformationInfo.PanFactor;
        if (object.Equals(value, 1.0))
          point = new Point();
        this.TransformationInfo = new TransformationChangedEventArgs()
        {
          PanFactor = point,
          ZoomFactor = value
        };
        this.RaisePropertyChanged(nameof (ZoomFactor));
        this.RaisePropertyChanged(nameof (ZoomInEnabled));
        this.RaisePropertyChanged(nameof (ZoomOutEnabled));
      }
    }

    public bool ZoomFinished
    {
      get
      {
        return this.m_ZoomFinished;
      }
      set
      {
        if (this.m_ZoomFinished == value)
          return;
        this.m_ZoomFinished = value;
        this.RaisePropertyChanged(nameof (ZoomFinished));
      }
    }

    /// <summary>
    /// MaxZoom and MinZoom stay 0 until InitializeViewportProperties sets 10 and 1, so before that
    /// ZoomInEnabled is false.
    /// </summary>
    public bool ZoomInEnabled => this.ZoomFactor < this.MaxZoom;

    public bool ZoomOutEnabled => this.ZoomFactor > this.MinZoom;

    public double ZoomStep { get; private set; }

    /// <summary>
    /// Looks up the image set's loop speed; a negative speed queues a user message. Because
    /// UseDefaultLoopSpeed is true, the application's default looping speed is returned.
    /// </summary>
    private int RequiredFps
    {
      get
      {
        IImageSet imageSet = ImageSetManager.Instance.GetImageSet(this.ImageSetId, false);
        if (imageSet.LoopSpeed < 0)
          MessageManager.AddMessage(new UserMessage(NlsId.ApplicationLoopSpeedNotFound));
        return this.UseDefaultLoopSpeed ? ApplicationInfoUtils.GetApplicationInfo().DefaultLoopingSpeed : imageSet.LoopSpeed;
      }
    }

    private bool UseDefaultLoopSpeed => true;

    /// <summary>
    /// Releases the image set through the manager only when frames were taken for it, then
    /// disposes; forceRemove is passed on to the manager.
    /// </summary>
    public void Clear(bool forceRemove = false)
    {
      if (this.m_Frames != null && this.ImageSetId != Guid.Empty)
        ImageSetManager.Instance.ReleaseImageSet(this.ImageSetId, forceRemove);
      this.Dispose();
    }

    /// <summary>
    /// After the base class clears its own handlers, each subscriber is removed from these events
    /// by walking its invocation list.
    /// </summary>
    public override void ClearAllEventHandlers()
    {
      base.ClearAllEventHandlers();
      if (this.ContextMenuVisibilityChanged != null)
      {
        foreach (EventHandler @delegate in this.ContextMenuVisibilityChanged.GetInvocationList())
          this.ContextMenuVisibilityChanged -= @delegate;
      }
      if (this.ThumbnailDroppedEvent != null)
      {
        foreach (EventHandler<ThumbnailDroppedEventArgs> @delegate in this.ThumbnailDroppedEvent.GetInvocationList())
          this.ThumbnailDroppedEvent -= @delegate;
      }
      if (this.ClearViewportEvent != null)
      {
        foreach (EventHandler @delegate in this.ClearViewportEvent.GetInvocationList())
          this.ClearViewportEvent -= @delegate;
      }
      if (this.LiveSnapshotRetrieved != null)
      {
        foreach (LiveSnapshotRetrievedDelegate @delegate in this.LiveSnapshotRetrieved.GetInvocationList())
          this.LiveSnapshotRetrieved -= @delegate;
      }
      if (this.ThumbnailDropping == null)
        return;
      foreach (EventHandler<ThumbnailDroppingEventArgs> @delegate in this.ThumbnailDropping.GetInvocationList())
        this.ThumbnailDropping -= @delegate;
    }

    /// <summary>
    /// The frame loop is stopped and ImageSetId is cleared here, which also stops a loading
    /// thread that is waiting and keeps its finished load off this viewport.
    /// </summary>
    public virtual void Dispose()
    {
      // Stopped first so that no timer tick runs after the frames and image set below are dropped.
      this.StopAnimation();
      this.m_SettingsObserver = null;
      this.ClearAllEventHandlers();
      if (this.m_ImageSource != null)
      {
        this.m_ImageSource.Dispose();
        this.m_ImageSource = null;
      }
      this.m_Frames = null;
      // Unhooked so later changes to the image set no longer call UpdateImage on this disposed
      // instance.
      if (this.m_ImageSet != null)
        this.m_ImageSet.ChangedEvent -= new EventHandler(this.OnImageSetChangedEventHandler);
      this.m_ImageSet = null;
      this.ImageSetInUse = Guid.Empty;
      this.ImageSetId = Guid.Empty;
      this.PlayCommand = null;
      this.FocusCommand = null;
      this.ChangeLoopDirectionCommand = null;
      this.SkipFrameCommand = null;
      this.ContextMenuItemCommand = null;
      this.EscapeCommand = null;
      this.NextPhaseCommand = null;
      this.PreviousPhaseCommand = null;
      this.NextSliceCommand = null;
      this.PreviousSliceCommand = null;
      // An empty property name tells WPF bindings that every property may have changed.
      this.RaisePropertyChanged(string.Empty);
    }

    /// <summary>
    /// Accepts a single Thumbnail or a collection of them, shown with a highlight and a Move
    /// effect, but only when drag source and target sit in the same window.
    /// </summary>
    public void DragOver(IDropInfo dropInfo)
    {
      if (!(dropInfo.Data is Thumbnail) && !(dropInfo.Data is IEnumerable<Thumbnail>))
        return;
      // Casts to the concrete DropInfo to reach the drag source element.
      UIElement visualSource = ((DropInfo) dropInfo).DragInfo.VisualSource;
      UIElement visualTarget = dropInfo.VisualTarget;
      if (visualSource != null && visualTarget != null && Window.GetWindow(visualSource) != Window.GetWindow(dropInfo.VisualTarget))
        return;
      dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
      dropInfo.Effects = DragDropEffects.Move;
    }

    /// <summary>
    /// Turns dropped thumbnails into image sets and raises ThumbnailDroppedEvent, unless a
    /// ThumbnailDropping listener cancels or the examination check fails.
    /// </summary>
    public void Drop(IDropInfo dropInfo)
    {
      if (!(dropInfo.Data is Thumbnail) && !(dropInfo.Data is IEnumerable<Thumbnail>))
        return;
      List<Thumbnail> thumbnailList = new List<Thumbnail>();
      if (dropInfo.Data is IEnumerable<Thumbnail> thumbnails)
        thumbnailList.AddRange(thumbnails);
      else
        thumbnailList.Add((Thumbnail) dropInfo.Data);
      // Dropping a single thumbnail of the image set already shown does nothing.
      if (thumbnailList.Count == 1 && thumbnailList.First().ImageSet == this.ImageSetId)
        return;
      ThumbnailDroppingEventArgs e = new ThumbnailDroppingEventArgs(thumbnailList, this);
      this.ThumbnailDropping?.Invoke(this, e);
      if (e.Cancel)
        return;
      List<IImageSet> imageSetList = new List<IImageSet>();
      if (thumbnailList.FirstOrDefault() != null)
        imageSetList.AddRange(thumbnailList.Select(t => ImageSetManager.Instance.GetImageSet(t.ImageSet, false)));
      // In a viewport tied to an examination, one image set from another examination rejects the
      // whole drop.
      if (this.m_ExaminationId != null && imageSetList.Any(i => i.ExaminationID != this.m_ExaminationId))
        return;
      this.ThumbnailDroppedEvent?.Invoke(this, new ThumbnailDroppedEventArgs(imageSetList, this));
    }

    public void FocusViewportExecute()
    {
      this.IsViewportFocused = true;
    }

    public void HideMagnifyingGlass()
    {
      this.IsMagnifyingGlassEnabled = false;
    }

    /// <summary>
    /// Sets zoom limits 1 to 10 in steps of 0.1 and brightness and contrast to the middle of their
    /// 0..100 range, then watches the two zoom settings.
    /// </summary>
    protected void InitializeViewportProperties(IImageSet imageSet)
    {
      this.MinZoom = 1.0;
      this.MaxZoom = 10.0;
      this.ZoomStep = 0.1;
      this.Brightness = 50f;
      this.Contrast = 50f;
      this.m_SettingsObserver = new PropertyObserver<UserSettings>(SettingsUtils.UserSettings).RegisterHandler(n => n.UseSmoothZoomMethod, new Action<UserSettings>(this.UseSmoothZoomMethodSettingChanged)).RegisterHandler(n => n.ZoomInGesture, new Action<UserSettings>(this.UseZoomInGestureSettingChanged));
      this.SnapshotTakenEvent += new EventHandler<SnapshotTakenEventArgs>(this.SnapshotTakenEventHandler);
      this.ImageSetInUse = imageSet.ImageSetID;
      // The counts must be stored before SetInitialFrame, which clamps and divides by
      // TimeFramesCount.
      this.m_SpaceFramesCount = imageSet.SpaceFramesCount;
      this.m_TimeFramesCount = imageSet.TimeFramesCount;
      this.SetInitialFrame(imageSet.ImageSetID);
      // Picks a loop direction with more than one frame: slices fall back to phases, and phases
      // switch to slices only when there are several slices.
      if (this.LoopDirection == LoopDirection.SpaceFrames && this.m_SpaceFramesCount <= 1)
        this.LoopDirection = LoopDirection.TimeFrames;
      else if (this.LoopDirection == LoopDirection.TimeFrames && this.m_TimeFramesCount <= 1 && this.m_SpaceFramesCount > 1)
        this.LoopDirection = LoopDirection.SpaceFrames;
    }

    /// <summary>
    /// Clears the loading state only for a viewport that shows an image set whose frames are
    /// converted.
    /// </summary>
    protected virtual void CheckUpdateLoadingFlags(IImageSet imageSet, bool applySubtraction = false)
    {
      if (this.ImageSetId == Guid.Empty || !imageSet.FramesConverted)
        return;
      this.UpdateLoadingFlags();
    }

    /// <summary>
    /// Enables the controls when the set has more than one frame; nothing here disables them again.
    /// </summary>
    protected void UpdateViewportControlEnabled(IImageSet imageSet)
    {
      if (imageSet.Frames == null || imageSet.Frames.Count <= 1)
        return;
      this.ViewportControlsEnabled = true;
    }

    protected void InitializeCommands(IImageSet imageSet)
    {
      this.PlayCommand = new RelayCommand(new Action(this.PlayExecute));
      this.FocusCommand = new RelayCommand(new Action(this.FocusViewportExecute));
      this.ChangeLoopDirectionCommand = new RelayCommand(new Action(this.ChangeDirectionExecute), new Func<bool>(this.CanChangeDirectionExecute));
      this.SkipFrameCommand = new RelayCommand<SkipFrameActions>(new Action<SkipFrameActions>(this.SkipFrameExecute), new Func<SkipFrameActions, bool>(this.CanSkipFrameExecute));
      this.ContextMenuItemCommand = new RelayCommand<ContextMenuActions>(new Action<ContextMenuActions>(this.ContextMenuItemExecute));
    }

    /// <summary>
    /// A copy of the frame list is taken, then ImageSetId is set before the current frame is pushed
    /// into the bitmap source, which must already exist.
    /// </summary>
    protected virtual void SetImageSetData(IImageSet imageSet)
    {
      this.m_Frames = imageSet.Frames.Select(f => f).ToList();
      this.SetImageSetProperties(imageSet);
      IImageFrame currentImageFrame = this.GetCurrentImageFrame(imageSet, this.SpaceFrameNumber, this.TimeFrameNumber);
      this.m_ImageSource.SetImageFrame(currentImageFrame, imageSet.CalculatedLut);
      this.RaisePropertyChanged("Image");
    }

    /// <summary>
    /// Asks for a canvas-only snapshot; SnapshotTakenEventHandler passes the result to
    /// LiveSnapshotRetrieved.
    /// </summary>
    public void RetrieveLiveSnapshot()
    {
      this.SnapshotMode = SnapshotMode.CanvasOnly;
    }

    /// <summary>
    /// Ignored while loading. Both numbers are clamped to at least 1 and, when the counts are
    /// known, to at most the counts: with 20 phases and 5 slices, (0, 7) becomes phase 1, slice 5.
    /// The image and notifications are refreshed only if a number changed.
    /// </summary>
    public void SetCurrentFrame(int timeFrameNumber, int spaceFrameNumber)
    {
      if (this.IsLoading)
        return;
      if (timeFrameNumber < 1)
        timeFrameNumber = 1;
      if (spaceFrameNumber < 1)
        spaceFrameNumber = 1;
      if (this.TimeFramesCount > 0 && timeFrameNumber > this.TimeFramesCount)
        timeFrameNumber = this.TimeFramesCount;
      if (this.SpaceFramesCount > 0 && spaceFrameNumber > this.SpaceFramesCount)
        spaceFrameNumber = this.SpaceFramesCount;
      bool timeFrameChanged = timeFrameNumber != this.m_TimeFrameNumber;
      bool spaceFrameChanged = spaceFrameNumber != this.m_SpaceFrameNumber;
      this.m_TimeFrameNumber = timeFrameNumber;
      this.m_SpaceFrameNumber = spaceFrameNumber;
      if (!(timeFrameChanged | spaceFrameChanged))
        return;
      this.UpdateImage();
      if (timeFrameChanged)
        this.RaisePropertyChanged(nameof (TimeFrameNumber));
      if (spaceFrameChanged)
        this.RaisePropertyChanged(nameof (SpaceFrameNumber));
      this.RaisePropertyChanged(nameof (FrameIndex));
    }

    protected void SetImageSetProperties(IImageSet imageSet)
    {
      this.ImageSetId = imageSet.ImageSetID;
      this.RaisePropertyChanged(nameof (TimeFramesCount));
      this.RaisePropertyChanged(nameof (SpaceFramesCount));
    }

    /// <summary>
    /// InitialFrameNumber is a 0-based space-major index: 44 with 20 phases gives phase 44 % 20 + 1
    /// = 5 and slice 44 / 20 + 1 = 3. Without a usable initial number the middle frame is shown.
    /// </summary>
    public void SetInitialFrame(Guid imageSetId)
    {
      if (this.m_DefaultFrameNumberSet || imageSetId == Guid.Empty)
        return;
      IImageSet imageSet = ImageSetManager.Instance.GetImageSet(imageSetId, false);
      if (imageSet != null && imageSet.InitialFrameNumber >= 0 && this.TimeFramesCount > 0)
      {
        int timeFrameNumber = imageSet.InitialFrameNumber % this.TimeFramesCount + 1;
        int spaceFrameNumber = imageSet.InitialFrameNumber / this.TimeFramesCount + 1;
        this.SetCurrentFrame(timeFrameNumber, spaceFrameNumber);
      }
      else
        this.SetMiddleFrame();
    }

    /// <summary>
    /// Empty hook called from UpdateLoadingFlags for derived viewports.
    /// </summary>
    protected virtual void SetLoadingFlagText()
    {
    }

    /// <summary>
    /// Does nothing if unchanged, or if asked to show while the menu has hidden the overlay;
    /// otherwise the image is re-rendered.
    /// </summary>
    public void ShowFixedOverlay(bool show)
    {
      if (this.FixedOverlayVisible == show || show && this.m_FixedOverlayHiddenByMenu)
        return;
      this.FixedOverlayVisible = show;
      this.RaisePropertyChanged(nameof (FixedOverlayVisible));
      this.UpdateImage();
    }

    /// <summary>
    /// Objects follow the fixed overlay, and are set even when the overlay request was refused.
    /// </summary>
    public void ShowObjects(bool show)
    {
      this.ShowFixedOverlay(show);
      this.ObjectsVisible = show;
    }

    public void ShowRelativeOverlay(bool show)
    {
      if (this.m_RelativeOverlayVisible == show)
        return;
      this.RelativeOverlayVisible = show;
    }

    /// <summary>
    /// Detaches and stops the timer and restores the frame spinner; the magnifying glass is hidden
    /// even when no loop was running.
    /// </summary>
    public void StopAnimation()
    {
      if (this.m_FrameLoopTimer != null)
      {
        this.m_FrameLoopTimer.Tick -= new EventHandler(this.FrameLoopTimerTickEventHandler);
        this.m_FrameLoopTimer.Stop();
        this.IsLooping = false;
        this.FrameSpinnerEnabled = true;
        this.m_FrameLoopTimer = null;
      }
      this.HideMagnifyingGlass();
    }

    /// <summary>
    /// Asks the manager to abort this set when it is loading anything, then clears the loading
    /// flags only if the set is still loading and this instance started a loading thread.
    /// </summary>
    public void StopLoading()
    {
      if (ImageSetManager.Instance.IsLoading)
        ImageSetManager.Instance.SetAbortLoading(new List<Guid>()
        {
          this.ImageSetId
        });
      this.m_ImageSet = ImageSetManager.Instance.GetImageSet(this.ImageSetId, false);
      if (this.m_ImageSet == null || !this.m_ImageSet.IsLoading || this.m_LoadingThread == null)
        return;
      this.m_ImageSet.IsLoading = false;
      this.IsLoading = false;
      this.RaisePropertyChanged("IsLoading");
    }

    /// <summary>
    /// The null-conditional call skips the argument evaluation as well, so without a bitmap source
    /// m_ImageSet is not read; the derived image properties are raised either way.
    /// </summary>
    public void UpdateImage()
    {
      this.m_ImageSource?.SetImageFrame(this.GetCurrentImageFrame(this.m_ImageSet, this.SpaceFrameNumber, this.TimeFrameNumber), this.m_ImageSet.CalculatedLut);
      this.RaisePropertyChanged(nameof (Image));
      this.RaisePropertyChanged(nameof (ImageOffsetX));
      this.RaisePropertyChanged(nameof (ImageOffsetY));
      this.RaisePropertyChanged(nameof (MissingImageTextVisibility));
    }

    public void UpdateImageSetMetadata(Guid imageSetId)
    {
      ImageSetManager.Instance.GetImageSet(imageSetId, false);
    }

    /// <summary>
    /// Receives the image set id and snapshot produced by a canvas-only snapshot.
    /// </summary>
    public delegate void LiveSnapshotRetrievedDelegate(LiveSnapshotRetrievedEventArgs eventArgs);

    public event EventHandler<ThumbnailDroppedEventArgs> ThumbnailDroppedEvent;

    public event EventHandler ClearViewportEvent;

    public event EventHandler ClearingViewportEvent;

    public event ViewportViewModel.LiveSnapshotRetrievedDelegate LiveSnapshotRetrieved;

    public event EventHandler<ThumbnailDroppingEventArgs> ThumbnailDropping;

    public event EventHandler ContextMenuVisibilityChanged;

    /// <summary>
    /// A direction is allowed only when more than one frame lies along it.
    /// </summary>
    private bool CanChangeLoopDirectionTo(LoopDirection direction)
    {
      return direction != LoopDirection.SpaceFrames ? this.TimeFramesCount > 1 : this.SpaceFramesCount > 1;
    }

    /// <summary>
    /// Switching is allowed only when the controls of the target axis are visible.
    /// </summary>
    private bool CanChangeDirectionExecute()
    {
      switch (this.LoopDirection)
      {
        case LoopDirection.TimeFrames:
          return this.SpaceControlsVisibility == Visibility.Visible;
        case LoopDirection.SpaceFrames:
          return this.TimeControlsVisibility == Visibility.Visible;
        default:
          return false;
      }
    }

    /// <summary>
    /// A step is blocked along the axis currently being looped and along an axis with at most one
    /// frame.
    /// </summary>
    private bool CanSkipFrameExecute(SkipFrameActions type)
    {
      switch (type)
      {
        case SkipFrameActions.PreviousFrameInTime:
        case SkipFrameActions.NextFrameInTime:
          return (!this.IsLooping || this.LoopDirection != LoopDirection.TimeFrames) && this.TimeFramesCount > 1;
        case SkipFrameActions.PreviousFrameInSpace:
        case SkipFrameActions.NextFrameInSpace:
          return (!this.IsLooping || this.LoopDirection != LoopDirection.SpaceFrames) && this.SpaceFramesCount > 1;
        default:
          return false;
      }
    }

    private void ChangeDirectionExecute()
    {
      if (!this.CanChangeDirectionExecute())
        return;
      this.LoopDirection = this.LoopDirection == LoopDirection.SpaceFrames ? LoopDirection.TimeFrames : LoopDirection.SpaceFrames;
    }

    /// <summary>
    /// Maps context-menu actions to snapshot modes, overlay toggles, zoom, contrast and brightness,
    /// the magnifying glass and clearing.
    /// </summary>
    private void ContextMenuItemExecute(ContextMenuActions type)
    {
      switch (type)
      {
        case ContextMenuActions.AddSnapshotToReport:
          this.SnapshotMode = SnapshotMode.AddSnapshotToReport;
          break;
        case ContextMenuActions.SaveSnapshotToDefaultLocation:
          this.SnapshotMode = SnapshotMode.SaveSnapshotToFileDefaultLocation;
          break;
        case ContextMenuActions.SaveSnapshotAs:
          this.SnapshotMode = SnapshotMode.SaveSnapshotAsDialog;
          break;
        case ContextMenuActions.FixedOverlayShowOrHide:
          // Clears the menu flag before showing, since ShowFixedOverlay refuses to show while it
          // is set; after hiding, the flag is recorded.
          if (!this.FixedOverlayVisible)
            this.m_FixedOverlayHiddenByMenu = false;
          this.ShowFixedOverlay(!this.FixedOverlayVisible);
          if (this.FixedOverlayVisible)
            break;
          this.m_FixedOverlayHiddenByMenu = !this.FixedOverlayVisible;
          break;
        case ContextMenuActions.RelativeOverlayShowOrHide:
          this.ShowRelativeOverlay(!this.m_RelativeOverlayVisible);
          break;
        case ContextMenuActions.LockOverlaysOnOrOff:
          this.LockRelativeOverlays = !this.m_LockOverlays;
          break;
        case ContextMenuActions.ZoomIn:
          // Steps up or clamps to the limit: 9.95 plus 0.1 would pass 10, so the zoom becomes 10.
          if (this.ZoomFactor + this.ZoomStep <= this.MaxZoom)
          {
            this.ZoomFactor += this.ZoomStep;
            break;
          }
          this.ZoomFactor = this.MaxZoom;
          break;
        case ContextMenuActions.ZoomOut:
          // Steps down or clamps to the limit: 1.05 minus 0.1 would fall below 1, so the zoom
          // becomes 1.
          if (this.ZoomFactor - this.ZoomStep >= this.MinZoom)
          {
            this.ZoomFactor -= this.ZoomStep;
            break;
          }
          this.ZoomFactor = this.MinZoom;
          break;
        case ContextMenuActions.DefaultZoom:
          this.ZoomFactor = 1.0;
          break;
        case ContextMenuActions.ShowContrastBrightnessWindow:
          // Values are truncated to int for the dialog; while the modal ShowDialog call runs,
          // edits come back through ContrastBrightnessWindowPropertyChanged, and the reference is
          // dropped once it closes.
          this.ContrastBrightnessWindow = new ContrastBrightnessViewModel()
          {
            Brightness = (int) this.Brightness,
            Contrast = (int) this.Contrast
          };
          this.ContrastBrightnessWindow.PropertyChanged += new PropertyChangedEventHandler(this.ContrastBrightnessWindowPropertyChanged);
          WindowManager.MakePopupWindow(this.ContrastBrightnessWindow, WindowManager.IsCloned(ImageSetManager.Instance.GetImageSet(this.ImageSetId, false)), null).ShowDialog();
          this.ContrastBrightnessWindow = null;
          break;
        case ContextMenuActions.DefaultContrastBrightness:
          this.Contrast = 50f;
          this.Brightness = 50f;
          this.RaisePropertyChanged(nameof (Contrast));
          this.RaisePropertyChanged(nameof (Brightness));
          break;
        case ContextMenuActions.MagnifyingGlassShowOrHide:
          this.IsMagnifyingGlassEnabled = !this.IsMagnifyingGlassEnabled;
          break;
        case ContextMenuActions.ClearViewport:
          // Listeners hear ClearingViewportEvent before ClearViewportEvent, both with null event
          // arguments.
          this.ClearingViewportEvent?.Invoke(this, null);
          this.ClearViewportEvent?.Invoke(this, null);
          break;
      }
    }

    /// <summary>
    /// Uses the same space-major order as FrameIndex, but with the image set's own phase count; a
    /// null set gives null.
    /// </summary>
    private IImageFrame GetCurrentImageFrame(IImageSet imageSet, int spaceFrame, int timeFrame)
    {
      return imageSet != null ? imageSet.Frames[(spaceFrame - 1) * imageSet.TimeFramesCount + (timeFrame - 1)] : null;
    }

    /// <summary>
    /// Order matters: SetImageSetData sets ImageSetId and m_Frames, which CheckUpdateLoadingFlags
    /// and the counts in InitializeViewportProperties then read.
    /// </summary>
    private void InitializeViewport(IImageSet imageSet)
    {
      this.InitializeCommands(imageSet);
      this.SetImageSetData(imageSet);
      this.UpdateViewportControlEnabled(imageSet);
      this.CheckUpdateLoadingFlags(imageSet);
      this.InitializeViewportProperties(imageSet);
    }

    /// <summary>
    /// IsLoading makes SetCurrentFrame ignore frame changes until the worker finishes.
    /// </summary>
    private void LoadFrames(IImageSet imageSet)
    {
      this.IsLoading = true;
      this.RaisePropertyChanged("IsLoading");
      this.m_LoadingThread = new Thread(() =>
      {
        // A set already loading elsewhere is polled every 100 ms; otherwise the manager updates
        // its frames on this worker thread.
        if (imageSet.IsLoading)
        {
          while (this.ImageSetId != Guid.Empty && imageSet.IsLoading)
            Thread.Sleep(100);
        }
        else
          ImageSetManager.Instance.UpdateImageSetFrames(imageSet.ImageSetID);
        if (Application.Current == null)
          return;
        // Invoke runs the rest on the UI thread at Render priority and blocks the worker until it
        // is done.
        Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
        {
          // A viewport cleared or disposed meanwhile has an empty ImageSetId and is left as it is.
          if (this.ImageSetId == Guid.Empty)
            return;
          if (this.m_ImageSet != null)
            this.m_ImageSet.ChangedEvent -= new EventHandler(this.OnImageSetChangedEventHandler);
          this.m_ImageSet = imageSet;
          this.m_ImageSet.ChangedEvent += new EventHandler(this.OnImageSetChangedEventHandler);
          // The bitmap source is built before InitializeViewport, which pushes frames into it.
          this.m_ImageSource = new RawDataBitmapSource(this.GetCurrentImageFrame(this.m_ImageSet, this.SpaceFrameNumber, this.TimeFrameNumber), this.m_ImageSet.CalculatedLut);
          // Cleared before InitializeViewport so the initial frame chosen there is not ignored by
          // SetCurrentFrame.
          this.IsLoading = false;
          this.InitializeViewport(imageSet);
          MessageManager.ShowPendingMessages();
          this.RaisePropertyChanged("Image");
          this.RaisePropertyChanged("IsLoading");
          // A null name refreshes every binding.
          this.RaisePropertyChanged(null);
        }));
      });
      this.m_LoadingThread.Start();
    }

    /// <summary>
    /// Toggles the loop: a running timer is stopped, otherwise a new one is started at RequiredFps.
    /// </summary>
    private void PlayExecute()
    {
      if (this.m_FrameLoopTimer != null)
      {
        this.StopAnimation();
      }
      else
      {
        // Unless overlays are locked, the relative overlay is hidden when playback starts.
        if (!this.LockRelativeOverlays)
          this.RelativeOverlayVisible = false;
        this.IsLooping = true;
        this.FrameSpinnerEnabled = false;
        this.RaisePropertyChanged(nameof (FrameSpinnerEnabled));
        if (this.m_FrameLoopTimer != null)
          return;
        // The tick interval in milliseconds: at 25 fps it is (int)(1000 / 25) = 40 ms. A rate of 0
        // makes the division infinite, and a negative rate gives a negative interval.
        this.m_TimerIntervalMilliseconds = (int) (1000.0 / this.RequiredFps);
        this.m_FrameLoopTimer = new DispatcherTimer(DispatcherPriority.Normal)
        {
          Interval = TimeSpan.FromMilliseconds(this.m_TimerIntervalMilliseconds)
        };
        this.m_FrameLoopTimer.Tick += new EventHandler(this.FrameLoopTimerTickEventHandler);
        this.m_FrameLoopTimer.Start();
      }
    }

    /// <summary>
    /// The middle is count / 2, plus one when odd: 20 gives 10 and 5 gives 3; a count of 0 gives 0,
    /// which SetCurrentFrame raises to 1.
    /// </summary>
    private void SetMiddleFrame()
    {
      // Invoke on the current thread's dispatcher runs the lambda at once when called from that
      // thread.
      Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
      {
        if (this.m_DefaultFrameNumberSet)
          return;
        int middleFrame = this.TimeFramesCount / 2;
        if (this.TimeFramesCount % 2 == 1)
          ++middleFrame;
        this.TimeFrameNumber = middleFrame;
        middleFrame = this.SpaceFramesCount / 2;
        if (this.SpaceFramesCount % 2 == 1)
          ++middleFrame;
        this.SpaceFrameNumber = middleFrame;
        this.m_DefaultFrameNumberSet = true;
      }));
    }

    /// <summary>
    /// Steps one frame and wraps: previous from frame 1 goes to the count, next from the last gives
    /// 0, which SetCurrentFrame clamps to 1 (with 20 phases, 20 goes to 1). An unknown action
    /// leaves frameNumber at -1 and keeps the current frame.
    /// </summary>
    private void SkipFrameExecute(SkipFrameActions type)
    {
      int frameNumber = -1;
      bool isSpaceFrame = false;
      switch (type)
      {
        case SkipFrameActions.PreviousFrameInTime:
          frameNumber = this.TimeFrameNumber != 1 ? this.TimeFrameNumber - 1 : this.TimeFramesCount;
          break;
        case SkipFrameActions.NextFrameInTime:
          frameNumber = this.TimeFrameNumber != this.TimeFramesCount ? this.TimeFrameNumber + 1 : 0;
          break;
        case SkipFrameActions.PreviousFrameInSpace:
          frameNumber = this.SpaceFrameNumber != 1 ? this.SpaceFrameNumber - 1 : this.SpaceFramesCount;
          isSpaceFrame = true;
          break;
        case SkipFrameActions.NextFrameInSpace:
          frameNumber = this.SpaceFrameNumber != this.SpaceFramesCount ? this.SpaceFrameNumber + 1 : 0;
          isSpaceFrame = true;
          break;
      }
      this.ClaimFocusTrigger = !this.ClaimFocusTrigger;
      if (isSpaceFrame)
        this.SpaceFrameNumber = frameNumber < 0 ? this.SpaceFrameNumber : frameNumber;
      else
        this.TimeFrameNumber = frameNumber < 0 ? this.TimeFrameNumber : frameNumber;
    }

    /// <summary>
    /// Marks the viewport loaded: clears converting and loading, hides the progress bar, runs the
    /// text hook and re-renders the current frame.
    /// </summary>
    protected void UpdateLoadingFlags()
    {
      this.IsConverting = false;
      this.RaisePropertyChanged(nameof (IsConverting));
      this.IsLoading = false;
      this.RaisePropertyChanged(nameof (IsLoading));
      this.ProgressBarVisibility = Visibility.Collapsed;
      this.SetLoadingFlagText();
      IImageFrame currentImageFrame = this.GetCurrentImageFrame(this.m_ImageSet, this.SpaceFrameNumber, this.TimeFrameNumber);
      this.m_ImageSource.SetImageFrame(currentImageFrame, this.m_ImageSet.CalculatedLut);
      this.ViewportLoaded = true;
      this.RaisePropertyChanged(nameof (Image));
      this.RaisePropertyChanged(nameof (ViewportLoaded));
    }

    /// <summary>
    /// Settings observer callback; re-reads the smooth-zoom setting through ImageZoomMode.
    /// </summary>
    private void UseSmoothZoomMethodSettingChanged(UserSettings userSettings)
    {
      this.RaisePropertyChanged(nameof (ImageZoomMode));
    }

    /// <summary>
    /// Settings observer callback; re-reads the zoom gesture setting through ReverseZoomGesture.
    /// </summary>
    private void UseZoomInGestureSettingChanged(UserSettings userSettings)
    {
      this.RaisePropertyChanged(nameof (ReverseZoomGesture));
    }

    /// <summary>
    /// Each tick advances one frame along the loop axis and wraps to 1 after the last; ticks after
    /// the loop is stopped or the viewport is emptied are ignored.
    /// </summary>
    private void FrameLoopTimerTickEventHandler(object sender, EventArgs e)
    {
      IImageSet imageSet = ImageSetManager.Instance.GetImageSet(this.ImageSetId, false);
      if (this.ImageSetId == Guid.Empty || imageSet == null || this.m_Frames == null || this.m_Frames.Count <= 0 || !this.IsLooping)
        return;
      if (this.LoopDirection == LoopDirection.TimeFrames)
      {
        if (this.TimeFrameNumber + 1 <= this.TimeFramesCount)
          this.TimeFrameNumber += 1;
        else
          this.TimeFrameNumber = 1;
      }
      else if (this.SpaceFrameNumber + 1 <= this.SpaceFramesCount)
        this.SpaceFrameNumber += 1;
      else
        this.SpaceFrameNumber = 1;
    }

    /// <summary>
    /// Copies live edits from the contrast and brightness dialog; other property names are ignored.
    /// </summary>
    private void ContrastBrightnessWindowPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Brightness")
      {
        this.Brightness = this.ContrastBrightnessWindow.Brightness;
        this.RaisePropertyChanged(nameof (Brightness));
      }
      else
      {
        if (e.PropertyName != "Contrast")
          return;
        this.Contrast = this.ContrastBrightnessWindow.Contrast;
        this.RaisePropertyChanged(nameof (Contrast));
      }
    }

    /// <summary>
    /// Forwards a snapshot to LiveSnapshotRetrieved only for the two canvas-only modes and only
    /// when a listener exists.
    /// </summary>
    private void SnapshotTakenEventHandler(object sender, SnapshotTakenEventArgs args)
    {
      if (this.LiveSnapshotRetrieved == null || this.SnapshotMode != SnapshotMode.CanvasOnly && this.SnapshotMode != SnapshotMode.SnapshotWithCanvasOnly)
        return;
      this.LiveSnapshotRetrieved(new LiveSnapshotRetrievedEventArgs(this.ImageSetId, args.Snapshot));
    }

    /// <summary>
    /// Any change reported by the image set re-renders the current frame.
    /// </summary>
    private void OnImageSetChangedEventHandler(object sender, EventArgs e)
    {
      this.UpdateImage();
    }
  }
}
