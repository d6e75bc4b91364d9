/*
 * Runs the main window of a tray application that shows status and settings panels for an eye
 * tracking device, driven through ELRuntimeApiHandler and SystemContainer. The constructor builds
 * the tray menu, creates the calibration, gaze and display windows, subscribes to SystemContainer
 * change events, registers the runtime callbacks and then initializes the device. Each
 * SystemContainer event enters through a Raise… method that moves the work onto the UI thread with
 * Dispatcher.BeginInvoke, and an Update… method then changes the controls. Device, calibration and
 * tracking updates share state across calls: the last device information, the last sampling-rate
 * mode, the calibration flag and the three status lines shown in infoTextBlock. Close and minimize
 * requests only hide the window; the tray Exit item is what shuts the application down.
 */
using TalnoLia.API;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;
using TalnoLia.WindowControls;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ExceptionEventArgs = TalnoLia.Events.ExceptionEventArgs;

namespace TalnoLia {
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window {
    //### Delegate functions and events ########################################################################
    #region

    private enum MainWindowAnimationType {
      /// <summary>
      /// Chooses how MaximizeMainWindowState shows the window: a plain show and raise, a
      /// half-opaque fade-in at the bottom-right corner, or a slide-up with fade of MainDialog.
      /// </summary>
      InvisibleToVisible,
      VisibleToInvisible,
      BottomLeftToCenter
    }

    private enum TrayIconState {
      /// <summary>
      /// Tray states that UpdateTrayIcon maps to three icon bitmaps; Disconnected shares its bitmap
      /// with any unlisted value.
      /// </summary>
      Disconnected,
      Connected,
      Tracking
    }

    /// <summary>
    /// The constructor subscribes LoggingContainer's ExceptionCallback here, so exceptions caught
    /// in the UI handlers below are passed on to it instead of escaping to the dispatcher.
    /// </summary>
    public event EventHandler<ExceptionEventArgs> ExceptionDetected;

    private void RaiseExceptionEvent(ExceptionEventArgs e) {
      ExceptionDetected?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps a caught exception together with the method name reported by
    /// HelperFunctions.GetMethodName; nothing is raised while no handler has subscribed.
    /// </summary>
    private void RaiseExceptionEvent(Exception e) {
      ExceptionEventArgs payload = new ExceptionEventArgs {
        Exc = e,
        Method = HelperFunctions.GetMethodName()
      };
      ExceptionDetected?.Invoke(this, payload);
    }

    #endregion
    //### private properties ###################################################################################
    #region
    private delegate void UpdateMetaDataDelegate();
    /// <summary>
    /// Parameterless delegate types that wrap UI updates for Dispatcher.BeginInvoke, which takes a
    /// Delegate and so needs each anonymous method converted to a concrete delegate type first.
    /// </summary>
    private delegate void DefaultDelegate();
    private delegate void VoidDelegate();
    private delegate void ClickDelegate();
    private delegate void DeviceInformationDelegate();
    private delegate void CalibrationProcessDelegate();
    private delegate void MaximizeMainWindowDelegate();
    private delegate void MinimizeMainWindowDelegate();
    private delegate void UDPConnectionDelegate();
    private delegate void LimitedBandwidthDelegate();
    private delegate void TrackingStateDelegate();
    private delegate void RawKeyDownDelegate();
    private delegate void SoftwareUpdateDelegate();

    /// <summary>
    /// The secondary windows are created once in the constructor and are only hidden or shown
    /// afterwards; their key handlers are wired there as well.
    /// </summary>
    private CalibrationWindow calibrationWindow;
    private GazeWindow gazeWindow;
    private DisplayWindow displayWindow;
    /// <summary>
    /// Last sampling-rate mode from a tracking state event. The constructor's -1, or any negative
    /// mode, means tracking is not running, and UpdateConnectionSettingsChangeUI checks this before
    /// it flags a restart.
    /// </summary>
    private int lastSamplingRate;

    /// <summary>
    /// Selects the branch that MaximizeMainWindowState takes each time the window is shown.
    /// </summary>
    private MainWindowAnimationType mainWindowAnimationType = MainWindowAnimationType.VisibleToInvisible;
    /// <summary>
    /// Guards the reads of currentUserControl and the panel slides started from device information
    /// updates and from Window_Loaded.
    /// </summary>
    private readonly object animationLock = new object();
    /// <summary>
    /// currentUserControl is the panel being shown, and BottomLeftToCenterAnimation sets it as soon
    /// as a slide starts. lastUserControl holds a button whose Canvas.Top is read as the slide
    /// target.
    /// </summary>
    private object currentUserControl = null;
    private object lastUserControl = null;

    /// <summary>
    /// The three status lines that UpdateMetaDataInfoFields joins into infoTextBlock: license or
    /// device state, tracking state or sampling rate, and calibration state.
    /// </summary>
    private string infoContent1 = Properties.Resources.status_noLicense;
    private string infoContent2 = Properties.Resources.status_operational;
    private string infoContent3 = Properties.Resources.status_noCalibration;
    private string br = Environment.NewLine;

    /// <summary>
    /// stateMachineIsUpdating is true while a calibration is present (CalibrationMethod not -1) and
    /// decides whether tracking hides or disables the gaze controls. applicationIsUpdating is set
    /// by a software update event and is never reset in this class.
    /// </summary>
    private bool stateMachineIsUpdating = false;
    private bool applicationIsUpdating = false;

    #endregion
    //### constructor(s) and initializer #######################################################################
    #region
    public MainWindow() {

      // InitializeComponent must run first, because every step below uses named XAML elements such
      // as notifyIcon, trackingMonitor and connectivityMonitor.
      InitializeComponent();
      {
        try {

          // Registers this window as the application's main window. The whole setup sits in one
          // try block, so a failing step skips every step after it and is only reported through
          // RaiseExceptionEvent.
          Application.Current.MainWindow = this;

          // Builds the tray icon's context menu with two entries: one shows the window, the other
          // disposes the tray icon and shuts the application down.
          MenuItem menuItemOpenControlCenter = new MenuItem { Header = Properties.Resources.menuItemOpenUIHeader };
          menuItemOpenControlCenter.Click += new RoutedEventHandler(MenuItem_OpenControlCenter_Click);

          MenuItem menuItemExit = new MenuItem { Header = Properties.Resources.menuItemExitHeader };
          menuItemExit.Click += new RoutedEventHandler(MenuItem_Exit_Click); ;

          ContextMenu contextMenu = new ContextMenu();
          contextMenu.Items.Add(menuItemOpenControlCenter);
          contextMenu.Items.Add(menuItemExit);
          notifyIcon.ContextMenu = contextMenu;

          // Shows the initial status lines from the field initializers before any device event has
          // arrived.
          UpdateMetaDataInfoFields();

          calibrationWindow = new CalibrationWindow();
          gazeWindow = new GazeWindow();
          displayWindow = new DisplayWindow();

          // Marks tracking as not running, so connection setting changes are ignored until a
          // tracking state event with a non-negative mode arrives.
          lastSamplingRate = -1;

          // Exceptions from the steps above this subscription are still caught below, but they
          // reach no handler, because RaiseExceptionEvent only invokes existing subscribers.
          this.ExceptionDetected += new EventHandler<ExceptionEventArgs>(LoggingContainer.Instance.ExceptionCallback);

          // Toggles on the two monitors start or stop tracking and show or hide the gaze controls.
          trackingMonitor.ToggleSystemEvent += new EventHandler<ToggleEventArgs>(TrackingMonitor_ToggleSystemEvent);
          connectivityMonitor.ToggleSystemEvent += new EventHandler<ToggleEventArgs>(ConnectivityMonitor_ToggleSystemEvent);

          captionUserControl.ClickNativeEvent += new EventHandler<RoutedEventArgs>(CaptionUserControl_ClickNativeEvent);

          // Only the calibration and gaze windows get key handlers; both mark Escape and Alt+F4 as
          // handled.
          calibrationWindow.KeyDown += new KeyEventHandler(Window_KeyDownEventHandler);
          gazeWindow.KeyDown += new KeyEventHandler(GazeWindow_KeyDownEventHandler);

          // Every SystemContainer event is routed to a Raise… method that moves the work onto the
          // UI thread.
          SystemContainer.Instance.DisplayChangeDetected += new EventHandler<DisplayGeometryListEventArgs>(SystemContainer_DisplayChangeDetected);
          SystemContainer.Instance.DeviceInformationChangeDetected += new EventHandler<DeviceInformationEventArgs>(SystemContainer_DeviceInformationChangeDetected);
          SystemContainer.Instance.CalibrationStateChangeDetected += new EventHandler<CalibrationStateEventArgs>(SystemContainer_CalibrationStateChangeDetected);
          SystemContainer.Instance.CalibrationProcessChangeDetected += new EventHandler<CalibrationProcessEventArgs>(SystemContainer_CalibrationProcessChangeDetected);
          SystemContainer.Instance.TrackingStateChangeDetected += new EventHandler<TrackingStateEventArgs>(SystemContainer_TrackingStateChangeDetected);
          SystemContainer.Instance.LimitedBandwidthDetected += new EventHandler<LimitedBandwidthEventArgs>(SystemContainer_LimitedBandwidthDetected);
          SystemContainer.Instance.SoftwareUpdateAvailable += new EventHandler<SoftwareUpdateEventArgs>(SystemContainer_SoftwareUpdateDetected);
          SystemContainer.Instance.UDPConnectionSettingsChangeEvent += new EventHandler<UDPConnectionNativeUserEvent>(SystemContainer_UserTrackingSettingsChangeEvent);
          SystemContainer.Instance.EyeImageChangeDetected += new EventHandler<EyeImageEventArgs>(SystemContainer_EyeImageChangeDectected);

          // The runtime callbacks are registered before InitDevice, and the SystemContainer
          // subscriptions above come before both, so events produced while the device initializes
          // already have handlers.
          ELRuntimeApiHandler.Instance.InitSampleCallback();
          ELRuntimeApiHandler.Instance.InitClientStateEventCallback();
          ELRuntimeApiHandler.Instance.InitCalibrationCallbacks();
          ELRuntimeApiHandler.Instance.InitValidationCallbacks();
          ELRuntimeApiHandler.Instance.InitTrackingStateCallback();
          ELRuntimeApiHandler.Instance.InitEyeImageCallback();
          ELRuntimeApiHandler.Instance.InitScreenConfigCallback();
          ELRuntimeApiHandler.Instance.InitDeviceEventCallback();
          ELRuntimeApiHandler.Instance.InitLimitedBandwidthCallback();

          ELRuntimeApiHandler.Instance.InitDevice(0, 0);

          // These calls run after all subscriptions, so any event they raise on SystemContainer
          // reaches the handlers above.
          SystemContainer.Instance.UDPConnectionTrigger();
          SystemContainer.Instance.DisplayInformationTrigger();
        }
        catch (Exception ec) {
          RaiseExceptionEvent(ec);
        }
      }
    }
    #endregion
    //### private callback(s) ##################################################################################
    #region
    private void SystemContainer_DisplayChangeDetected(object sender, DisplayGeometryListEventArgs e) {
      RaiseDisplayChangeEvents(e);
    }

    /// <summary>
    /// This shape is shared by every Raise… method. Off the UI thread, the update is queued with
    /// BeginInvoke and the call returns at once, so an exception thrown later inside the queued
    /// update is not caught here. On the UI thread, the update runs directly inside the try block.
    /// </summary>
    private void RaiseDisplayChangeEvents(DisplayGeometryListEventArgs e) {

      UpdateMetaDataDelegate d = delegate {
        UpdateDisplayChangeUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateDisplayChangeUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void UpdateDisplayChangeUI(DisplayGeometryListEventArgs e) {

      // Only the Init and Display tags move the window; Index and Geometry changes and unknown
      // tags leave it where it is. DisplayPrimaryIndex has to be a valid index into
      // DisplaySettingsList, because that entry is looked up first.
      switch (e.DisplayGeometryProperties.Tag) {

        case DisplayChangeEventTag.Init:
        case DisplayChangeEventTag.Display:
          UpdateDisplayChangeGeometryUI(e.DisplayGeometryProperties.DisplaySettingsList[e.DisplayGeometryProperties.DisplayPrimaryIndex].CustomGeometry);
          break;
        case DisplayChangeEventTag.Index:
        case DisplayChangeEventTag.Geometry:
          break;
        default:
          break;

      }

    }

    private void UpdateDisplayChangeGeometryUI(DisplayCameraPositionGeometry e) {

      // Converts the primary display's pixel bounds to device-independent units and puts the
      // window in the bottom-right corner, 50 pixels above the bottom edge. Example: bounds
      // 1920x1080, DpiScale 1.5 and a 400x300 window give Top = (1030 / 1.5) - 300 ≈ 386.7 and
      // Left = 1280 - 400 = 880.
      double scaling = SystemContainer.Instance.GetPrimaryRealDisplayDpi().DpiScale;
      Rectangle dispRectangle = SystemContainer.Instance.GetPrimaryRealDisplay().Bounds;
      this.Top = ((dispRectangle.Height - 50) / scaling) - this.Height;
      this.Left = (dispRectangle.Width / scaling) - this.Width;

    }

    private void SystemContainer_DeviceInformationChangeDetected(object sender, DeviceInformationEventArgs e) {
      RaiseDeviceChangeEvents(e);
    }

    private void RaiseDeviceChangeEvents(DeviceInformationEventArgs e) {

      DeviceInformationDelegate d = delegate {
        UpdateDeviceInformationUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateDeviceInformationUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private DeviceInformationEventArgs deviceInformationBuffer;
    private void UpdateDeviceInformationUI(DeviceInformationEventArgs e) {

      // Keeps the latest device information for UpdateTrackingStateUI, which reads
      // InitializedDevice and SamplingRateList from it. It is stored before the tag check, so even
      // an unknown tag replaces it.
      deviceInformationBuffer = e;

      switch (deviceInformationBuffer.Tag) {

        // A working device sets the caption to operational, disables the gaze controls until
        // calibration and shows the connected tray icon. The bottom-right tooltip then takes the
        // first matching case: firmware update, license ending soon, software update pending, or
        // none.
        case DeviceInformationEventTag.Init:
          DeactivateCaptionDisplay(Properties.Resources.status_operational);
          DisableTrackingMonitorGazeControls(Properties.Resources.status_operational);
          UpdateTrayIcon(TrayIconState.Connected);
          this.infoContent1 = String.Format(Properties.Resources.status_licenseType, deviceInformationBuffer.ProductType, deviceInformationBuffer.ProductClass);
          // TimeSpan.Days drops the fractional part toward zero. So 29.9 days left gives 29, and a
          // license that expires in 12 hours gives 0, which shows no validity hint.
          int numberOfRemainingDays = (deviceInformationBuffer.ValidUntil - DateTime.Now).Days;

          // A newer firmware overrides the operational state just set. The caption is disabled,
          // the tray shows disconnected, the first status line is replaced, and the information
          // panel slides in unless it is already showing.
          if (deviceInformationBuffer.FirmwareRevision < deviceInformationBuffer.AvailableFirmwareRevision) {
            // --- Firmware update available ---
            DisableCaptionDisplay(Properties.Resources.status_softwareUpdateAvailable);
            DisableTrackingMonitorGazeControls(Properties.Resources.status_softwareUpdateAvailable);
            UpdateTrayIcon(TrayIconState.Disconnected);
            this.infoContent1 = String.Format(Properties.Resources.status_softwareUpdateAvailable);
            bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleData] as Style);
            string content = String.Format(Properties.Resources.status_softwareUpdateAvailableTooltip, System.Environment.NewLine, deviceInformationBuffer.AvailableFirmwareMajorVersion, deviceInformationBuffer.AvailableFirmwareMinorVersion);
            bottomRightButton.ToolTip = content;

            // The indicator slides to bottomRightButton's Canvas.Top. When the slide completes,
            // the panel shown now is hidden and the information panel is shown.
            lock (animationLock) {
              if (this.currentUserControl != informationSettingsUserControl) {
                this.lastUserControl = bottomRightButton;
                BottomLeftToCenterAnimation((double)((Button)(this.lastUserControl)).GetValue(Canvas.TopProperty), this.currentUserControl, informationSettingsUserControl);
              }
            }
          } else if (numberOfRemainingDays > 0 && numberOfRemainingDays < 30) {
            // --- License validity information ---
            bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
            // Only 1 to 29 remaining days show this hint; 30 or more, or zero or fewer, skip this
            // branch.
            string header = String.Format(Properties.Resources.status_licenseValidity, numberOfRemainingDays);
            string content2 = Properties.Resources.status_licenseValidityExport;
            string content = header + System.Environment.NewLine + content2;
            bottomRightButton.ToolTip = content;
          } else if (applicationIsUpdating) {
            // --- Software update information ---
            bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
            // Reached only after UpdateSoftwareUpdateUI has set applicationIsUpdating, and only
            // when no firmware or license hint applies.
            bottomRightButton.ToolTip = Properties.Resources.status_validationError;
          } else {
            bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
            bottomRightButton.ToolTip = null;
          }

          // --- Calibration Display Infomation ---
          if (deviceInformationBuffer.IsDemoDevice == 1) {
            // IsDemoDevice is compared with 1; any other value hides the demo label.
            demoModeLabel.Content = Properties.Resources.calibration_demo;
            demoModeLabel.Visibility = Visibility.Visible;
          }
          else {
            demoModeLabel.Content = Properties.Resources.calibration_noDemo;
            demoModeLabel.Visibility = Visibility.Hidden;
          }

          break;

        // An expired license gets the same disabled state and information-panel slide as a
        // firmware update, with an overdue count in the tooltip.
        case DeviceInformationEventTag.InitExpired:
          DisableCaptionDisplay(Properties.Resources.status_expired);
          DisableTrackingMonitorGazeControls(Properties.Resources.status_expired);
          UpdateTrayIcon(TrayIconState.Disconnected);
          this.infoContent1 = String.Format(Properties.Resources.status_expired);
          bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleData] as Style);
          // For a past ValidUntil, Days is zero or negative and truncated toward zero, so one is
          // added to its absolute value. Expired 2.5 days ago gives -2, shown as 3; expired 5
          // hours ago gives 0, shown as 1.
          int numberOfOverdueDays = (deviceInformationBuffer.ValidUntil - DateTime.Now).Days;
          string content0 = String.Format(Properties.Resources.status_licenseOverdue, Math.Abs(numberOfOverdueDays) + 1);
          string content1 = Properties.Resources.status_licenseValidityExport;
          string content3 = content0 + System.Environment.NewLine + content1;
          bottomRightButton.ToolTip = content3;

          lock (animationLock) {
            if (this.currentUserControl != informationSettingsUserControl) {
              this.lastUserControl = bottomRightButton;
              BottomLeftToCenterAnimation((double)((Button)(this.lastUserControl)).GetValue(Canvas.TopProperty), this.currentUserControl, informationSettingsUserControl);
            }
          }

          // --- Calibration Display Infomation ---
          if (deviceInformationBuffer.IsDemoDevice == 1) {
            demoModeLabel.Content = Properties.Resources.calibration_demo;
            demoModeLabel.Visibility = Visibility.Visible;
          }
          else {
            demoModeLabel.Content = Properties.Resources.calibration_noDemo;
            demoModeLabel.Visibility = Visibility.Hidden;
          }
          break;

        // An outdated server disables the caption and tray like an expired license, but it does
        // not switch panels or touch the demo label.
        case DeviceInformationEventTag.InitServerOutdated:
          DisableCaptionDisplay(Properties.Resources.status_serverOutdated);
          DisableTrackingMonitorGazeControls(Properties.Resources.status_serverOutdated);
          UpdateTrayIcon(TrayIconState.Disconnected);
          this.infoContent1 = String.Format(Properties.Resources.status_serverOutdated);
          bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleData] as Style);
          bottomRightButton.ToolTip = Properties.Resources.status_serverOutdatedExport;
          break;

        // No license or a detached device clears the bottom-left bandwidth hint, shows the
        // disconnected tray icon and resets the first status line.
        case DeviceInformationEventTag.InitUnlicensed:
        case DeviceInformationEventTag.Deinit:
          DisableCaptionDisplay(Properties.Resources.status_disconnected);
          DisableTrackingMonitorGazeControls(Properties.Resources.status_disconnected);
          bottomLeftField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
          bottomLeftButton.ToolTip = null;
          UpdateTrayIcon(TrayIconState.Disconnected);
          this.infoContent1 = String.Format(Properties.Resources.status_noLicense);

          // The connection and chart panels are left for the calibration settings panel. The
          // indicator slides to that panel's own Canvas.Top rather than to a button's.
          if (this.currentUserControl == connectionSettingsUserControl) {
            BottomLeftToCenterAnimation((double)calibrationSettingsUserControl.GetValue(Canvas.TopProperty), this.currentUserControl, calibrationSettingsUserControl);
          }
          if (this.currentUserControl == chartUserControl) {
            BottomLeftToCenterAnimation((double)calibrationSettingsUserControl.GetValue(Canvas.TopProperty), this.currentUserControl, calibrationSettingsUserControl);
          }

          bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
          bottomRightButton.ToolTip = null;
          demoModeLabel.Content = Properties.Resources.calibration_noDemo;
          demoModeLabel.Visibility = Visibility.Hidden;

          break;

        // Limited bandwidth at initialization gets the same reset as Deinit, but the shown panel
        // and the demo label stay as they are.
        case DeviceInformationEventTag.InitLimitedBandwidth:
          DisableCaptionDisplay(Properties.Resources.status_disconnected);
          DisableTrackingMonitorGazeControls(Properties.Resources.status_disconnected);
          bottomLeftField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
          bottomLeftButton.ToolTip = null;
          UpdateTrayIcon(TrayIconState.Disconnected);
          this.infoContent1 = String.Format(Properties.Resources.status_noLicense);
          bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
          bottomRightButton.ToolTip = null;
          break;
        // An unknown tag is reported, yet the checks after the switch and the status refresh still
        // run with the stored information.
        default:
          RaiseExceptionEvent(new Exception(Properties.Resources.exceptionDeviceInformationTag + e.Tag.ToString()));
          break;
      }

      //Kontrolliere ob Eyetracking ist
      if (deviceInformationBuffer.ETSupport == 1) {
        // ETSupport must be exactly 1 for bottomCenterButton, which opens the connection settings
        // panel, to appear.
        bottomCenterButton.Visibility = Visibility.Visible;
      }
      else {
        bottomCenterButton.Visibility = Visibility.Hidden;
      }

      //Kontrolliere ob eye-tracking supports setup ist
      if (deviceInformationBuffer.SetupID == 1) {
        // SetupID 1 picks one setup label text; every other value picks the other.
        setupLabel.Content = Properties.Resources.calibration_glassesDemo;
      }
      else {
        setupLabel.Content = Properties.Resources.calibration_remoteTooltip;
      }

      // Refreshes infoTextBlock with the infoContent1 set by the matching case.
      UpdateMetaDataInfoFields();
    }

    private void SystemContainer_CalibrationProcessChangeDetected(object sender, CalibrationProcessEventArgs e) {
      RaiseCalibrationProcessChangeEvents(e);
    }

    private void RaiseCalibrationProcessChangeEvents(CalibrationProcessEventArgs e) {

      DefaultDelegate d = delegate {
        UpdateCalibrationProcessChangeUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateCalibrationProcessChangeUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void UpdateCalibrationProcessChangeUI(CalibrationProcessEventArgs e) {

      // Calibration start subscribes the raw Escape key handler, and stop or cancel removes it.
      // Removing a new delegate instance works because delegates compare equal by target and
      // method. Two Start events without a stop between them subscribe twice, and each removal
      // takes away one.
      switch (e.State) {
        case ELRuntimeAPIDataStructures.CalibrationState.Start:
          SystemContainer.Instance.KeyDownESCEvent += new EventHandler<RawKeyEventArgs>(SystemContainer_RawInputKeyDown);
          break;

        case ELRuntimeAPIDataStructures.CalibrationState.Stop:
        case ELRuntimeAPIDataStructures.CalibrationState.Canceled:
          SystemContainer.Instance.KeyDownESCEvent -= new EventHandler<RawKeyEventArgs>(SystemContainer_RawInputKeyDown);
          break;
        // NextPoint needs no UI change; any other state is reported as an exception.
        case ELRuntimeAPIDataStructures.CalibrationState.NextPoint:
          break;
        default:
          RaiseExceptionEvent(new Exception(Properties.Resources.exceptionCallbackTag + e.State.ToString()));
          break;
      }

    }

    private void SystemContainer_CalibrationStateChangeDetected(object sender, CalibrationStateEventArgs e) {
      RaiseCalibrationStateChangeEvents(e);
    }

    private void RaiseCalibrationStateChangeEvents(CalibrationStateEventArgs e) {

      DefaultDelegate d = delegate {
        UpdateCalibrationStateChangeUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateCalibrationStateChangeUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void UpdateCalibrationStateChangeUI(CalibrationStateEventArgs e) {

      // CalibrationMethod -1 means no calibration. The first calibrated state sets
      // stateMachineIsUpdating and hides the gaze controls once; later calibrated states only
      // refresh the third status line.
      if (e.CalibrationMethod != -1) {
        if (!stateMachineIsUpdating) {
          stateMachineIsUpdating = true;
          HideTrackingMonitorGazeControls(Properties.Resources.trackingStateDisabled);
        }

        // Formats the method, the left and right accepted point counts and the calibration
        // display's name.
        this.infoContent3 = String.Format(Properties.Resources.status_calibrationState,
            e.CalibrationMethod,
            e.NumAcceptedPointsLeft,
            e.NumAcceptedPointsRight,
            e.CalibrationDisplay.Name
            );
      }
      else {
        // Clearing the flag makes later tracking updates disable the gaze controls instead of
        // hiding them.
        stateMachineIsUpdating = false;

        DisableTrackingMonitorGazeControls(Properties.Resources.status_noCalibration);

        this.infoContent3 = String.Format(Properties.Resources.status_noCalibration);
      }

      UpdateMetaDataInfoFields();
    }

    private void SystemContainer_LimitedBandwidthDetected(object sender, LimitedBandwidthEventArgs e) {
      RaiseBandwidthLimitationEvents(e);
    }


    private void RaiseBandwidthLimitationEvents(LimitedBandwidthEventArgs e) {

      LimitedBandwidthDelegate d = delegate {
        UpdateBandwidthLimitationUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateBandwidthLimitationUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void UpdateBandwidthLimitationUI(LimitedBandwidthEventArgs e) {
      // Highlights the bottom-left field with a bandwidth tooltip. The next tracking state, or an
      // unlicensed, Deinit or limited-bandwidth device update, clears it again.
      bottomLeftField.Style = (Application.Current.Resources[Properties.Resources.styleData] as Style);
      bottomLeftButton.ToolTip = Properties.Resources.status_limitedBandwidthTooltip;
    }

    private void SystemContainer_UserTrackingSettingsChangeEvent(object sender, UDPConnectionNativeUserEvent e) {
      RaiseConnectionSettingsChangeEvents(e);
    }

    private void RaiseConnectionSettingsChangeEvents(UDPConnectionNativeUserEvent e) {
      ClickDelegate d = delegate {
        UpdateConnectionSettingsChangeUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateConnectionSettingsChangeUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void UpdateConnectionSettingsChangeUI(UDPConnectionNativeUserEvent e) {
      // A connection settings change flags the upper-right field and puts a restart hint on
      // bottomCenterButton only while tracking runs (lastSamplingRate 0 or above). The next
      // tracking state update clears both.
      if (this.lastSamplingRate >= 0) {
        upperRightField.Style = (Application.Current.Resources[Properties.Resources.styleData] as Style);
        bottomCenterButton.ToolTip = Properties.Resources.status_restartToLoad;
      }
    }

    private void SystemContainer_RawInputKeyDown(object sender, RawKeyEventArgs e) {
      RaiseKeydownEvents(e);
    }

    private void RaiseKeydownEvents(RawKeyEventArgs e) {

      RawKeyDownDelegate d = delegate {
        RawKeyDownUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          RawKeyDownUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void RawKeyDownUI(RawKeyEventArgs e) {
      // Any raw Escape key delivered while a calibration is running stops calibration or
      // validation; the event argument is not inspected.
      ELRuntimeApiHandler.Instance.StopCalibrationValidation();
    }

    private void SystemContainer_TrackingStateChangeDetected(object sender, TrackingStateEventArgs e) {
      RaiseTrackingStateChangeEvents(e);
    }

    private void SystemContainer_SoftwareUpdateDetected(object sender, SoftwareUpdateEventArgs e) {
      RaiseSoftwareUpdateEvents(e);
    }
    private void RaiseSoftwareUpdateEvents(SoftwareUpdateEventArgs e) {

      SoftwareUpdateDelegate d = delegate {
        UpdateSoftwareUpdateUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateSoftwareUpdateUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void UpdateSoftwareUpdateUI(SoftwareUpdateEventArgs e) {
      // --- Software update information ---
      this.applicationIsUpdating = true;
      // The flag set just above makes a later Init device update without a firmware or license
      // hint keep showing this same tooltip.
      bottomRightField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
      bottomRightButton.ToolTip = Properties.Resources.status_validationError;
    }

    private void RaiseTrackingStateChangeEvents(TrackingStateEventArgs e) {

      TrackingStateDelegate d = delegate {
        UpdateTrackingStateUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateTrackingStateUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void UpdateTrackingStateUI(TrackingStateEventArgs e) {
      // Every tracking state first clears the bandwidth highlight and the restart hint, then
      // records the mode. A negative mode means tracking stopped; 0 or more is an index into the
      // device's sampling-rate list.
      bottomLeftField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
      bottomLeftButton.ToolTip = null;
      upperRightField.Style = (Application.Current.Resources[Properties.Resources.styleDataDisabled] as Style);
      bottomCenterButton.ToolTip = null;

      this.lastSamplingRate = e.Info.mode;

      if (this.lastSamplingRate < 0) {
        // Device was turned off or got disconnected ...
        if (deviceInformationBuffer.InitializedDevice) {
          // The caption and tray go back to operational only when the stored device information
          // reports an initialized device; infoContent2 is reset either way.
          DeactivateCaptionDisplay(Properties.Resources.status_operational);
          DisableTrackingMonitorGazeControls(Properties.Resources.status_operational);
          UpdateTrayIcon(TrayIconState.Connected);
        }
        this.infoContent2 = String.Format(Properties.Resources.status_operational);
      }
      else {

        // While tracking runs, the caption is active and the tray shows tracking. The gaze
        // controls are hidden while a calibration exists and disabled when none does.
        ActivateCaptionDisplay(Properties.Resources.status_connected);

        if (this.stateMachineIsUpdating) {
          HideTrackingMonitorGazeControls(Properties.Resources.trackingStateDisabled);
        }
        else {
          DisableTrackingMonitorGazeControls(Properties.Resources.status_noCalibration);
        }

        UpdateTrayIcon(TrayIconState.Tracking);

        //Update Sampling Rate on main window regarding selected sampling rate mode
        // A mode with no rate in the last device's list, or one before any device event, leaves
        // the line as it is.
        if (deviceInformationBuffer != null && e.Info.mode < deviceInformationBuffer.SamplingRateList.Count) {
          // Example: mode 1 with SamplingRateList [30, 60, 120] shows 60 in the second status
          // line.
          int samplingRate = deviceInformationBuffer.SamplingRateList[e.Info.mode];
          this.infoContent2 = String.Format(Properties.Resources.status_samplingRate, samplingRate);
        }
      }

      UpdateMetaDataInfoFields();

    }

    private void SystemContainer_EyeImageChangeDectected(object sender, EyeImageEventArgs e) {
      RaiseEyeImageChangeEvents(e);
    }

    private void RaiseEyeImageChangeEvents(EyeImageEventArgs e) {

      UpdateMetaDataDelegate d = delegate {
        UpdateEyeImageUI(e);
      };
      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          UpdateEyeImageUI(e);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void UpdateEyeImageUI(EyeImageEventArgs e) {

      // An empty or negative image size is ignored before any bitmap is allocated.
      if (e.Info.cols <= 0 || e.Info.rows <= 0) { return; }

      // Builds an 8-bit indexed GDI+ bitmap of cols by rows and copies byteSize raw bytes from the
      // native buffer into its locked pixel memory. The bits are unlocked in finally even if the
      // copy throws.
      Bitmap bitmap = new Bitmap(e.Info.cols, e.Info.rows, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

      try {
        System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(System.Drawing.Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
        try {

          HelperFunctions.CopyMemory(bitmapData.Scan0, e.Info.data, (UInt32)(e.Info.byteSize));
        }
        finally {
          bitmap.UnlockBits(bitmapData);
        }
        // Ownership of the bitmap passes to UpdateEyeImage, which disposes it. Only if locking or
        // copying throws is it disposed here, and that exception is not reported.
        this.UpdateEyeImage(bitmap);
      }
      catch (Exception) {
        bitmap.Dispose();
      }
    }

    //Update Eye Images
    public void UpdateEyeImage(Bitmap eyeImageBmp) {
      // Encodes the bitmap as PNG into a memory stream and decodes it into a frozen BitmapImage.
      // OnLoad reads the whole stream during EndInit, so the stream can be disposed when the using
      // block ends, and Freeze makes the image usable from other threads. The input bitmap is
      // disposed in every case.
      try {
        BitmapImage eyeBmp = new BitmapImage();
        using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
          eyeImageBmp.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
          memory.Position = 0;
          eyeBmp.BeginInit();
          eyeBmp.StreamSource = memory;
          eyeBmp.CacheOption = BitmapCacheOption.OnLoad;
          eyeBmp.EndInit();
          eyeBmp.Freeze();
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
      finally {
        eyeImageBmp.Dispose();
      }
    }

    private void CaptionUserControl_ClickNativeEvent(object sender, RoutedEventArgs e) {
      // A caption click hides the window through ToggleMainWindowState, which always hides and
      // never shows.
      ToggleMainWindowState();
    }
    #endregion
    //Keyboard Events
    private void Window_KeyDownEventHandler(object sender, KeyEventArgs e) {
      // && binds tighter than ||, so this matches Escape, or Alt+F4 reported as Key.System with
      // SystemKey F4.
      if (e.Key == Key.Escape || e.Key == Key.System && e.SystemKey == Key.F4) {
        e.Handled = true;
      }
    }
    private void GazeWindow_KeyDownEventHandler(object sender, KeyEventArgs e) {
      if (e.Key == Key.Escape || e.Key == Key.System && e.SystemKey == Key.F4) {
        e.Handled = true;
        // In the gaze window, these keys also hide the gaze controls and deactivate the
        // connectivity monitor.
        HideTrackingMonitorGazeControls(Properties.Resources.trackingStateDisabled);
      }
    }

    //### private control handler(s) ###########################################################################
    #region

    private void Window_Loaded(object sender, RoutedEventArgs e) {

      // Shows the window. On first load, with no panel shown yet, it slides the indicator to
      // centerLeftButton and opens the calibration settings panel.
      ShowMainWindowState();

      lock (animationLock) {
        if (this.currentUserControl == null) {
          this.lastUserControl = centerLeftButton;
          BottomLeftToCenterAnimation((double)((Button)(this.lastUserControl)).GetValue(Canvas.TopProperty), this.currentUserControl, calibrationSettingsUserControl);
        }
      }

      // The HwndSource exists once the window has loaded, so the message hook is added here rather
      // than in the constructor.
      HwndSource source = (HwndSource)PresentationSource.FromDependencyObject(this);
      source.AddHook(new HwndSourceHook(WindowProc));
    }
    /*
     * handle sys command messages to intercept ALT + F4 default handling procedure
     */
    IntPtr WindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {

      // Watches the system close command (title-bar close or Alt+F4) to stop tracking. handled
      // stays false and zero is returned, so default processing continues and raises Closing,
      // which hides the window.
      switch (msg) {
        case 0x0112: // WM_SYSCOMMAND
          if ((int)wParam == 0xF060) // SC_CLOSE
          {
            ELRuntimeApiHandler.Instance.StopTracking();
          }
          break;

      }
      return IntPtr.Zero;
    }

    private void MainWindow_AddHandler(object sender, KeyEventArgs e) {
    }

    private void MainWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      try {
        // DragMove throws unless the left mouse button is down, so the button state is checked
        // first; the catch reports anything else.
        if (System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed) {
          DragMove();
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      // Closing is always cancelled. The gaze controls and gaze window are hidden if visible, the
      // calibration window is hidden, and the main window only hides.
      e.Cancel = true;
      if (gazeWindow.Visibility == Visibility.Visible) {
        HideTrackingMonitorGazeControls(Properties.Resources.trackingStateDisabled);
        gazeWindow.Visibility = Visibility.Hidden;
      }
      calibrationWindow.Visibility = Visibility.Hidden;
      ToggleMainWindowState();
    }

    private void MainWindow_StateChanged(object sender, EventArgs e) {
      // Maximize is undone, and minimize becomes hiding at normal size, so the window is only ever
      // normal-sized and either visible or hidden.
      if (WindowState == WindowState.Maximized) {
        WindowState = WindowState.Normal;
      }
      if (WindowState == WindowState.Minimized) {
        WindowState = WindowState.Normal;
        ToggleMainWindowState();
      }
    }

    private void TrackingMonitor_ToggleSystemEvent(object sender, ToggleEventArgs e) {
      // The toggle's Active flag is inverted: an active toggle stops tracking, and an inactive one
      // starts it.
      ControlTrackingState(!e.Active);
    }

    private void ControlTrackingState(bool active) {
      // --- Control Tracking State ---
      if (active) {
        // If the height, depth or angle of the current camera geometry is missing, device
        // information is requested again. Tracking then starts at the current sampling rate either
        // way.
        DisplayCameraPositionGeometry geometry = SystemContainer.Instance.GetCurrentGeometry();
        if (!geometry.Height.HasValue || !geometry.Depth.HasValue || !geometry.Angle.HasValue) {
          SystemContainer.Instance.DeviceInformationTrigger();
        }
        ELRuntimeApiHandler.Instance.StartTracking(SystemContainer.Instance.GetCurrentSampingRate());
      }
      else {
        ELRuntimeApiHandler.Instance.StopTracking();
      }
    }

    private void ActivateCaptionDisplay(string value = "") {
      // These three wrappers forward a status text to trackingMonitor's active, deactivated and
      // disabled states.
      trackingMonitor.ActivateInvoked(value);
    }

    private void DeactivateCaptionDisplay(string value = "") {
      trackingMonitor.DeactivateInvoked(value);
    }

    private void DisableCaptionDisplay(string value = "") {
      trackingMonitor.DisableInvoked(value);
    }

    private void ConnectivityMonitor_ToggleSystemEvent(object sender, ToggleEventArgs e) {
      try {
        // Inverted like the tracking toggle: an inactive toggle shows the gaze window and
        // activates the connectivity monitor, and an active one hides both.
        if (!e.Active) {
          ShowTrackingMonitorGazeControls(Properties.Resources.connectivityStateActive);
        }
        else {
          HideTrackingMonitorGazeControls(Properties.Resources.trackingStateDisabled);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void ShowTrackingMonitorGazeControls(string value = "") {
      // The gaze control helpers pair the gaze window with connectivityMonitor. Show activates
      // both; hide and disable both deactivate the window and differ only in the monitor state
      // they set.
      gazeWindow.ActivateWindow();
      connectivityMonitor.ActivateInvoked(value);
    }

    private void HideTrackingMonitorGazeControls(string value = "") {
      gazeWindow.DeactivateWindow();
      connectivityMonitor.DeactivateInvoked(value);
    }

    private void DisableTrackingMonitorGazeControls(string value = "") {
      gazeWindow.DeactivateWindow();
      connectivityMonitor.DisableInvoked(value);
    }

    //Tray Icon menu item actions
    private void MenuItem_OpenControlCenter_Click(object sender, RoutedEventArgs e) {
      ShowMainWindowState();
    }

    private void TrayIcon_Open_UI(object sender, RoutedEventArgs e) {
      ShowMainWindowState();
    }

    private void BottomLeftButton_Click(object sender, RoutedEventArgs e) {
      ShowMainWindowState();
    }

    //Close window on exit menu item
    private void MenuItem_Exit_Click(object sender, RoutedEventArgs e) {
      // Hides the secondary windows and disposes the tray icon before the application shuts down.
      this.gazeWindow.Visibility = Visibility.Hidden;
      this.calibrationWindow.Visibility = Visibility.Hidden;
      DestroyMetaDataControl();

      Application.Current.Shutdown();
    }

    #endregion
    //### private method(s) ####################################################################################
    #region
    private void UpdateMetaDataInfoFields() {
      // Joins the three status lines with the platform newline; callers change infoContent1 to
      // infoContent3 first and then call this.
      infoTextBlock.Text = infoContent1 + br + infoContent2 + br + infoContent3;
    }

    private void DestroyMetaDataControl() {
      // The tray icon is hidden, cleared and disposed only when its Icon is set.
      if (notifyIcon.Icon != null) {
        notifyIcon.Visibility = Visibility.Hidden;
        notifyIcon.Icon = null;
        notifyIcon.Dispose();
      }
    }

    //### private animation(s) and window position changer(s):###########################################################################
    
    private void TriggerBottomLeftToCenterAnimation(double currentButtonTop, object lastUserControl = null, object currentUserControl = null) {

      // Queues the panel slide on the UI thread when called from another thread; button handlers
      // run on the UI thread and call it directly.
      VoidDelegate d = delegate {
        BottomLeftToCenterAnimation(currentButtonTop, lastUserControl, currentUserControl);
      };
      try {
        if (!this.Dispatcher.CheckAccess()) {
          this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          BottomLeftToCenterAnimation(currentButtonTop, lastUserControl, currentUserControl);
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void BottomLeftToCenterAnimation(double currentButtonTop, object lastUserControl = null, object currentUserControl = null) {

      // Slides lastSelectedTrigger from its own Canvas.Top to currentButtonTop in 100 ms. Here
      // lastUserControl is the panel to hide and currentUserControl the panel to show, not the
      // fields with the same names.
      double top = (double)lastSelectedTrigger.GetValue(Canvas.TopProperty);
      Duration duration = new Duration(TimeSpan.FromMilliseconds(100));
      DoubleAnimation slideAnimation = new DoubleAnimation(top, currentButtonTop, duration) {

      };

      Storyboard storyboard = new Storyboard();

      storyboard.Children.Add(slideAnimation);

      Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(Canvas.TopProperty));
      Storyboard.SetTargetName(slideAnimation, lastSelectedTrigger.Name);

      // The field is updated before the slide finishes, so any check made meanwhile already sees
      // the new panel.
      this.currentUserControl = currentUserControl;

      // Panels switch only when the slide completes, and the old one is hidden before the new one
      // is shown. Passing the same panel for both therefore leaves it visible.
      storyboard.Completed += delegate (object sender, EventArgs e) {

        if (lastUserControl != null) {
          var last = (lastUserControl as UserControl);
          last.Visibility = Visibility.Hidden;
        }

        if (currentUserControl != null) {
          var current = (currentUserControl as UserControl);
          current.Visibility = Visibility.Visible;
        }

      };

      // Beginning with this window as the container resolves the target by name in its name scope;
      // true makes the storyboard controllable.
      storyboard.Begin(this, true);

    }

    /// <summary>
    /// Each button handler slides the indicator to the clicked button's Canvas.Top and opens its
    /// panel: calibration settings, client management, information settings, application settings,
    /// connection settings or chart.
    /// </summary>
    private void BottomLeftButtonUserControl_Click(object sender, RoutedEventArgs e) {

      Button button = (sender as Button);
      TriggerBottomLeftToCenterAnimation((double)button.GetValue(Canvas.TopProperty), this.currentUserControl, calibrationSettingsUserControl);
    }

    private void UpAndDownLeftButtonUserControl_Click(object sender, RoutedEventArgs e) {
      Button button = (sender as Button);
      TriggerBottomLeftToCenterAnimation((double)button.GetValue(Canvas.TopProperty), this.currentUserControl, clientManagementUserControl);
    }

    //Bottom-right button user control handler
    private void BottomRightButtonUserControl_Click(object sender, RoutedEventArgs e) {

      Button button = (sender as Button);
      TriggerBottomLeftToCenterAnimation((double)button.GetValue(Canvas.TopProperty), this.currentUserControl, informationSettingsUserControl);
    }

    //Up-right button user control handler
    private void UpAndDownRightButtonUserControl_Click(object sender, RoutedEventArgs e) {

      Button button = (sender as Button);
      TriggerBottomLeftToCenterAnimation((double)button.GetValue(Canvas.TopProperty), this.currentUserControl, applicationSettingsUserControl);
    }

    private void BottomCenterButtonUserControl_Click(object sender, RoutedEventArgs e) {

      Button button = (sender as Button);
      TriggerBottomLeftToCenterAnimation((double)button.GetValue(Canvas.TopProperty), this.currentUserControl, connectionSettingsUserControl);
    }

    private void UpperLeftButtonUserControl_Click(object sender, RoutedEventArgs e) {

      Button button = (sender as Button);
      TriggerBottomLeftToCenterAnimation((double)button.GetValue(Canvas.TopProperty), this.currentUserControl, chartUserControl);
    }
    private void ShowMainWindowState() {

      // Shows the window through MaximizeMainWindowState on the UI thread; the tray menu, tray
      // click, bottom-left button and Window_Loaded all use it.
      MaximizeMainWindowDelegate d = delegate {
        MaximizeMainWindowState();
      };

      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          MaximizeMainWindowState();
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void MaximizeMainWindowState() {

      switch (mainWindowAnimationType) {
        case MainWindowAnimationType.InvisibleToVisible:

          // A hidden window is made fully opaque, activated and brought to the front. The Topmost
          // true/false pair raises it above other windows without leaving it topmost. An already
          // visible window is only raised.
          if (this.Visibility == Visibility.Hidden) {

            this.Visibility = Visibility.Visible;
            this.Opacity = 1;

            this.Activate();

            this.Topmost = true;
            this.Topmost = false;
            this.Focus();

          }
          else if (this.Visibility == Visibility.Visible) {
            this.Topmost = true;
            this.Topmost = false;
          }
          break;
        case MainWindowAnimationType.VisibleToInvisible:
          // Places the window in the bottom-right corner of the primary working area in
          // device-independent units, then fades MainDialog from the window's 0.5 to full opacity
          // in 300 ms. Storyboard_Completed then activates and focuses it. Example: working area
          // right 1920 and bottom 1040 at DpiScale 1.25 with a 400x300 window gives Left = 1536 -
          // 400 = 1136 and Top = 832 - 300 = 532.
          double actualWidth = this.ActualWidth;
          double actualHeight = this.ActualHeight;

          Rectangle controlWorkingArea = SystemContainer.Instance.GetPrimaryRealDisplay().WorkingArea;
          double scaling = SystemContainer.Instance.GetPrimaryRealDisplayDpi().DpiScale;

          this.Left = controlWorkingArea.Right / scaling - actualWidth;
          this.Top = controlWorkingArea.Bottom / scaling - actualHeight;
          this.Visibility = Visibility.Visible;
          this.Opacity = 0.5;

          double fromOpacity = this.Opacity;
          double toOpacity = 1;
          Duration durationOpacity = new Duration(TimeSpan.FromMilliseconds(300));
          DoubleAnimation fadeAnimation = new DoubleAnimation(fromOpacity, toOpacity, durationOpacity);

          Storyboard storyboard = new Storyboard();
          storyboard.Children.Add(fadeAnimation);

          Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath(OpacityProperty));
          Storyboard.SetTargetName(fadeAnimation, MainDialog.Name);

          storyboard.Completed += new EventHandler(Storyboard_Completed);

          storyboard.Begin(this, true);

          this.Topmost = true;
          this.Topmost = false;

          break;

        case MainWindowAnimationType.BottomLeftToCenter:

          // Sets the window's Top 200 units below toTop, then animates MainDialog's Canvas.Top
          // from that Top to toTop while fading it in, both over 150 ms. Here the working area is
          // multiplied by DpiScale. Example: working area 1920x1040, screen height 1080, DpiScale
          // 1 and a 400x300 window give Left 1520, Top 940, workarea 0 and toTop 740.
          if (this.Visibility == Visibility.Hidden) {

            double zoomValue = SystemContainer.Instance.GetCurrentRealDisplayDpi().DpiScale;

            this.Left = (double)(SystemContainer.Instance.GetCurrentRealDisplay().WorkingArea.Width) * zoomValue - this.Width;

            double distanceFromTaskbar = 200;
            this.Top = (double)(SystemContainer.Instance.GetCurrentRealDisplay().WorkingArea.Height) * zoomValue - this.Height + distanceFromTaskbar;

            MainDialog.Visibility = Visibility.Visible;

            double fromOpacity1 = 0;
            double toOpacity1 = 1;
            Duration duration1 = new Duration(TimeSpan.FromMilliseconds(150));

            DoubleAnimation fadeAnimation1 = new DoubleAnimation(fromOpacity1, toOpacity1, duration1);

            double fromLeft = (double)this.Top;
            // workarea is zero at DpiScale 1 and otherwise scales the taskbar height by (1 -
            // DpiScale). A 40-pixel taskbar at 1.25 gives -10, so toTop becomes 1300 - 300 + 10 =
            // 1010 for a 300-high window.
            double workarea = (double)(SystemContainer.Instance.GetCurrentRealDisplay().Bounds.Height - SystemContainer.Instance.GetCurrentRealDisplay().WorkingArea.Height) * (1 - zoomValue);

            double toTop = (double)(SystemContainer.Instance.GetCurrentRealDisplay().WorkingArea.Height) * zoomValue - this.Height - workarea;

            Duration duration2 = new Duration(TimeSpan.FromMilliseconds(150));
            DoubleAnimation storyboardAnimation = new DoubleAnimation(fromLeft, toTop, duration2);

            Storyboard storyboard1 = new Storyboard();

            storyboard1.Children.Add(fadeAnimation1);
            storyboard1.Children.Add(storyboardAnimation);

            Storyboard.SetTargetProperty(fadeAnimation1, new PropertyPath(OpacityProperty));
            Storyboard.SetTargetProperty(storyboardAnimation, new PropertyPath(Canvas.TopProperty));

            Storyboard.SetTargetName(fadeAnimation1, MainDialog.Name);
            Storyboard.SetTargetName(storyboardAnimation, MainDialog.Name);

            storyboard1.Completed += new EventHandler(BottomLeftToCenterAnimation_Completed);

            storyboard1.Begin(this, true);
          }
          else if (this.Visibility == Visibility.Visible) {
            this.Activate();

            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
          }

          break;

        default:
          // Any other value is reported as an exception, and the window stays as it is.
          RaiseExceptionEvent(new Exception(Properties.Resources.exceptionMainWindowAnimationTag + mainWindowAnimationType.ToString()));
          break;
      }

    }
    private void ToggleMainWindowState() {

      // Always hides, whatever the current state, and is queued on the UI thread when needed.
      MinimizeMainWindowDelegate d = delegate {
        MinimizeMainWindowState();
      };

      try {
        if (!Dispatcher.CheckAccess()) {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
        }
        else {
          MinimizeMainWindowState();
        }
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void MinimizeMainWindowState() {
      // The window is hidden and set to zero opacity; MaximizeMainWindowState restores both before
      // showing it again.
      this.Visibility = Visibility.Hidden;
      this.Opacity = 0;
    }

    private void UpdateTrayIcon(TrayIconState state) {
      try {
        Uri uri;
        // Tracking uses bitmapConnected and Connected uses bitmapOperational; Disconnected and
        // unknown states use bitmapDisconnected. An invalid URI string from the resources throws
        // and is reported instead of changing the icon.
        switch (state) {
          case TrayIconState.Connected:
            uri = new Uri(Properties.Resources.bitmapOperational);
            break;
          case TrayIconState.Disconnected:
          default:
            uri = new Uri(Properties.Resources.bitmapDisconnected);
            break;
          case TrayIconState.Tracking:
            uri = new Uri(Properties.Resources.bitmapConnected);
            break;
        }
        notifyIcon.IconSource = new BitmapImage(uri);
      }
      catch (Exception ec) {
        RaiseExceptionEvent(ec);
      }
    }

    private void Storyboard_Completed(object sender, EventArgs e) {
      // Runs after the fade-in, activating, raising and focusing the window once it is fully
      // visible.
      this.Activate();

      this.Topmost = true;
      this.Topmost = false;
      this.Focus();
    }

    private void BottomLeftToCenterAnimation_Completed(object sender, EventArgs e) {
      // Runs after the slide-up, with the same activation, raise and focus as after the fade-in.
      this.Activate();

      this.Topmost = true;
      this.Topmost = false;
      this.Focus();
    }
    #endregion
  }
}
