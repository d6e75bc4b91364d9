/*
 * Shows device, sampling-rate and calibration status as one label line, kept current by events
 * from SystemContainer. The constructor subscribes to three SystemContainer events, and each event
 * takes the same path: a thin overload drops the sender, a dispatcher wrapper moves the work onto
 * the control's UI thread, and a Handle method rewrites one of three text fields. Each Handle
 * method ends with SetText, which rebuilds the whole label from those fields. The last device
 * event is kept so tracking events can turn a mode index into a sampling rate. Exceptions are
 * raised through ExceptionDetected, which the constructor connects to the logging container.
 */
using System;
using System.Windows.Controls;
using TalnoLia.DataContainer;
using TalnoLia.Events;

namespace TalnoLia.SubUserControls
{
    /// <summary>
    /// Interaktionslogik für StatusBarUserControl.xaml
    /// </summary>
    public partial class StatusBarUserControl : UserControl
    {
        // Exception callback
        public event EventHandler<ExceptionEventArgs> ExceptionDetected;
        /// <summary>
        /// Forwards already-built arguments unchanged; the default branch of the device handler
        /// uses it with a custom exception.
        /// </summary>
        private void OnExceptionDetected(ExceptionEventArgs e)
        {
            ExceptionDetected?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps a caught exception together with the name returned by
        /// Helper.HelperFunctions.GetMethodName, so the logger receives both.
        /// </summary>
        private void OnExceptionDetected(Exception e)
        {
            ExceptionEventArgs args = new ExceptionEventArgs();
            args.Exc = e;
            args.Method = Helper.HelperFunctions.GetMethodName();
            ExceptionDetected?.Invoke(this, args);
        }
        
        /// <summary>
        /// These defaults stay until the matching event arrives; the constructor does not call
        /// SetText, so the label shows nothing from them before the first event.
        /// </summary>
        private string _textDevice = Loc.i18n.StatusDeviceNotDef;
        private string _textSamplingRate = Loc.i18n.StatusCtrlNotDef;
        private string _textCalibrationState = Loc.i18n.StatusCalNotDef;
        private string _textSep = Loc.i18n.StatusSep;
        
        /// <summary>
        /// Constructor of StatusBarUserControl class
        /// </summary>
        public StatusBarUserControl()
        {
            InitializeComponent();
            // The logging callback is attached before the SystemContainer subscriptions, so errors
            // from the first events already reach the logger.
            this.ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
            // Subscription to device event change event
            SystemContainer.Instance.DeviceInformationChangeDetected +=
                OnDeviceInformationEvent;
            SystemContainer.Instance.CalibrationStateChangeDetected +=
                OnCalibrationStateEvent;
            SystemContainer.Instance.TrackingStateChangeDetected +=
                OnTrackingStateEvent;
        }
        
        /// <summary>
        /// The three event handlers are built alike, so a change to one pattern usually needs the
        /// same change in the other two.
        /// </summary>
        private void OnDeviceInformationEvent(object sender, DeviceInformationEventArgs e)
        {
            OnDeviceInformationEvent(e);
        }

        private void OnDeviceInformationEvent(DeviceInformationEventArgs e)
        {
            try
            {
                // Events may come from a non-UI thread, and statusBarLabel may only be touched on
                // its dispatcher thread. The try block covers a direct call and the queuing call
                // only; a handler queued by BeginInvoke runs later, outside this catch.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            HandleDeviceInformationEvent(e);
                        }));
                }
                else
                {
                    HandleDeviceInformationEvent(e);
                }
            }
            catch (Exception ex)
            {
                OnExceptionDetected(ex);
            }
        }
        
        /// <summary>
        /// Null until the first device event. The tracking handler reads its SamplingRateList, so a
        /// tracking event that comes first shows the not-defined rate.
        /// </summary>
        private DeviceInformationEventArgs _device;
        
        private void HandleDeviceInformationEvent(DeviceInformationEventArgs e)
        {
            // The event is stored before the switch, so even a tag that falls to the default
            // branch replaces the device used for later rate lookups.
            this._device = e;
            switch (_device.Tag)
            {
                case DeviceInformationEventTag.Init:
                    _textDevice = string.Format(Loc.i18n.StatusDeviceConnected, _device.ProductType, _device.ProductClass);
                    break;
                case DeviceInformationEventTag.InitUnlicensed:
                // An unlicensed init and a deinit both show the same not-defined device text.
                case DeviceInformationEventTag.Deinit:
                    _textDevice = string.Format(Loc.i18n.StatusDeviceNotDef);
                    break;
                case DeviceInformationEventTag.InitLimitedBandwidth:
                    _textDevice = string.Format(Loc.i18n.StatusDeviceLicenseBandwidthRestriction);
                    break;
                case DeviceInformationEventTag.InitExpired:
                    _textDevice = string.Format(Loc.i18n.StatusDeviceLicenseTimeRestriction);
                    break;
                case DeviceInformationEventTag.InitServerOutdated:
                    _textDevice = string.Format(Loc.i18n.StatusDeviceServerOutdated);
                    break;
                default:
                    // An unknown tag leaves _textDevice unchanged and reports an exception, but
                    // SetText still runs afterwards.
                    var exc = new ExceptionEventArgs();
                    exc.Exc = new Exception(Loc.i18n.ExceptionNotImplementedCase + _device.Tag);
                    exc.Method = Helper.HelperFunctions.GetMethodName();
                    OnExceptionDetected(exc);
                    break;
            }

            SetText();
        }
        
        private void OnCalibrationStateEvent(object sender, CalibrationStateEventArgs e)
        {
            OnCalibrationStateEvent(e);
        }
        private void OnCalibrationStateEvent(CalibrationStateEventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            HandleCalibrationStateEvent(e);
                        }));
                }
                else
                {
                    HandleCalibrationStateEvent(e);
                }
            }
            catch (Exception ex)
            {
                OnExceptionDetected(ex);
            }
        }
        
        private void HandleCalibrationStateEvent(CalibrationStateEventArgs e)
        {
            // A method of -1 means no calibration is selected, and the default not-defined text is
            // restored.
            if (e.CalibrationMethod != -1)
            {
                var toReplace = Loc.i18n.CalibrationCalibratedAccuracySuffix;
                var calibName = e.CalibrationDisplay.Name;
                // Only the first occurrence of the accuracy suffix is removed from the display
                // name; a name without it is used as is.
                var toBeRemovedIndex = calibName.IndexOf(toReplace);
                if (toBeRemovedIndex >= 0)
                {
                    calibName = calibName.Remove(toBeRemovedIndex, toReplace.Length);
                }
                // The arguments fill the format items by position: method, left accepted points,
                // right accepted points, then the shortened name.
                _textCalibrationState = string.Format(Loc.i18n.StatusCalSelected, 
                    e.CalibrationMethod,
                    e.NumAcceptedPointsLeft,
                    e.NumAcceptedPointsRight, calibName);
            }
            else
            {
                _textCalibrationState = string.Format(Loc.i18n.StatusCalNotDef);
            }

            SetText();
        }
        
        private void OnTrackingStateEvent(object sender, TrackingStateEventArgs e)
        {
            OnTrackingStateEvent(e);
        }

        private void OnTrackingStateEvent(TrackingStateEventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            HandleTrackingStateEvent(e);
                        }));
                }
                else
                {
                    HandleTrackingStateEvent(e);
                }
            }
            catch (Exception ex)
            {
                OnExceptionDetected(ex);
            }
        }

        private void HandleTrackingStateEvent(TrackingStateEventArgs e)
        {
            // A negative mode means there is no active sampling rate to show, and so does a mode
            // with no rate in the last device's list, or no device event yet.
            if (e.Info.mode < 0 || _device == null || e.Info.mode >= _device.SamplingRateList.Count)
            {
                _textSamplingRate = string.Format(Loc.i18n.StatusCtrlNotDef);
            }
            else
            {
                // The mode indexes the stored device's rate list; for example, mode 2 with a list
                // of 60, 120 and 250 shows 250.
                int sr = _device.SamplingRateList[e.Info.mode];
                _textSamplingRate = string.Format(
                    Loc.i18n.StatusCtrlAvailable, sr);
            }

            SetText();
        }
        
        private void SetText()
        {
            // The label always shows device, sampling rate and calibration in this order, joined
            // by the separator, so any single update redraws all three parts.
            statusBarLabel.Content = 
                _textDevice + 
                _textSep + 
                _textSamplingRate + 
                _textSep +
                _textCalibrationState;
        }
    }
}
