using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;
using static TalnoLia.API.ELRuntimeAPIDataStructures;

namespace TalnoLia.API
{
    /// <summary>
    /// Singleton through which every call into the runtime goes. Each call and callback is reported
    /// to LoggingContainer; the callbacks turn the runtime's data into event args for
    /// SystemContainer.
    /// </summary>
    public class ELRuntimeApiHandler
    {
        #region static members

        /// <summary>
        /// One lock guards creation of the instance, so concurrent first calls still get the same
        /// handler.
        /// </summary>
        private static readonly object ELRuntimeApiHandlerLock = new object();
        private static ELRuntimeApiHandler _instance = null;

        #endregion

        #region events

        /// <summary>
        /// Private, and subscribed only in the constructor, so LoggingContainer is the sole
        /// listener for these reports.
        /// </summary>
        private event EventHandler<ExceptionEventArgs> ExceptionDetected;
        private event EventHandler<RuntimeAPICallEventArgs> RuntimeAPICallDetected;

        private void RaiseExceptionEvent(Exception e)
        {
            ExceptionEventArgs args = new ExceptionEventArgs { Exc = e, Method = HelperFunctions.GetMethodName() };
            ExceptionDetected?.Invoke(this, args);
        }

        /// <summary>
        /// Each parameter is logged in its Convert.ToString form, so a null parameter shows as an
        /// empty string. Callbacks pass their own notifier kind so the log can tell them from
        /// calls.
        /// </summary>
        private void OnRuntimeAPICall(APINotification notifier, string function, object[] parameters, int returnValue = 0, Exception exc = null, HeadSample sample = default)
        {
            RuntimeAPICallEventArgs args = new RuntimeAPICallEventArgs
            {
                Notifier = notifier,
                Function = function,
                Parameter = parameters.Select(p => Convert.ToString(p)).ToList(),
                ReturnValue = returnValue,
                Exc = exc,
                Sample = sample
            };
            RuntimeAPICallDetected?.Invoke(this, args);
        }

        #endregion

        public static ELRuntimeApiHandler Instance
        {
            get
            {
                lock (ELRuntimeApiHandlerLock)
                {
                    // Every access takes the lock, not only the first one.
                    return _instance ?? (_instance = new ELRuntimeApiHandler());
                }
            }
        }

        public ELRuntimeApiHandler()
        {
            // Each instance hooks itself to LoggingContainer, so a report raised after
            // construction always has a listener.
            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
            RuntimeAPICallDetected += LoggingContainer.Instance.RuntimeAPICallCallback;
        }

        /// <summary>
        /// Runs one runtime call and reports it with its parameters, return value and exception.
        /// A call that throws returns -1.
        /// </summary>
        private int Call(string function, Func<int> call, params object[] parameters)
        {
            // Stays -1 when the call throws. A call that itself returns -1 shows up as -1 too;
            // only the reported exception tells the two apart.
            int returnValue = -1;
            Exception exc = null;
            try
            {
                returnValue = call();
            }
            catch (Exception e)
            {
                exc = e;
            }
            // Reported after the call whether it succeeded or threw. The exception is not
            // rethrown, so callers see only the return value.
            OnRuntimeAPICall(APINotification.Function, function, parameters, returnValue, exc);
            return returnValue;
        }

        #region calls

        /// <summary>
        /// 0, 0 takes any tracker; the USB listener passes the plugged tracker's ids.
        /// </summary>
        public int InitDevice(int vendorId, int productId) => Call(nameof(ELRuntimeAPI.init), () => ELRuntimeAPI.init(vendorId, productId), vendorId, productId);
        /// <summary>
        /// The method group is passed as the Func&lt;int&gt; itself; no parameters are logged.
        /// </summary>
        public int DeinitDevice() => Call(nameof(ELRuntimeAPI.deinit), ELRuntimeAPI.deinit);
        public int RequestDeviceInformation() => Call(nameof(ELRuntimeAPI.requestDeviceInformation), ELRuntimeAPI.requestDeviceInformation);
        public int StartTracking(int samplingRate) => Call(nameof(ELRuntimeAPI.startTracking), () => ELRuntimeAPI.startTracking(samplingRate), samplingRate);
        public int StopTracking() => Call(nameof(ELRuntimeAPI.stopTracking), ELRuntimeAPI.stopTracking);
        public int StopCalibrationValidation() => Call(nameof(ELRuntimeAPI.stopCalibrationValidation), ELRuntimeAPI.stopCalibrationValidation);
        public int StartDumpHeadSamples() => Call(nameof(ELRuntimeAPI.startDumpHeadSamples), ELRuntimeAPI.startDumpHeadSamples);
        public int StopDumpHeadSamples() => Call(nameof(ELRuntimeAPI.stopDumpHeadSamples), ELRuntimeAPI.stopDumpHeadSamples);
        public int SetEnableRemote(bool enabled) => Call(nameof(ELRuntimeAPI.setEnableRemote), () => ELRuntimeAPI.setEnableRemote(enabled), enabled);
        public int SetFeatureEnabled(Feature feature, bool enabled) => Call(nameof(ELRuntimeAPI.setFeatureEnabled), () => ELRuntimeAPI.setFeatureEnabled(feature, enabled), feature, enabled);
        public int SetCalibrationMethod(int calibrationMethod) => Call(nameof(ELRuntimeAPI.setCalibrationMethod), () => ELRuntimeAPI.setCalibrationMethod(calibrationMethod), calibrationMethod);
        public int UpdateFirmware() => Call(nameof(ELRuntimeAPI.updateFirmware), ELRuntimeAPI.updateFirmware);
        public int DisconnectClient(int clientID) => Call(nameof(ELRuntimeAPI.disconnectClient), () => ELRuntimeAPI.disconnectClient(clientID), clientID);

        /// <summary>
        /// Writes the current sampling settings (SystemContainer's current rate) to the tracker.
        /// </summary>
        public int WriteEEPROM()
        {
            // Read once, so the rate logged is the rate written. It is 0 while no device is known.
            int samplingRate = SystemContainer.Instance.GetCurrentSampingRate();
            return Call(nameof(ELRuntimeAPI.writeEEPROM), () => ELRuntimeAPI.writeEEPROM(samplingRate), samplingRate);
        }

        /// <summary>
        /// The event's fields are read for the log before Call runs, so a null event throws to the
        /// caller and nothing is reported.
        /// </summary>
        public int SetUDPConnection(UDPConnectionNativeUserEvent e) =>
            Call(nameof(ELRuntimeAPI.setUDPConnection), () => ELRuntimeAPI.setUDPConnection(e.ListenIP, e.ListenPort, e.SendIP, e.SendPort), e.ListenIP, e.ListenPort, e.SendIP, e.SendPort);

        /// <summary>
        /// Hands the runtime a display's geometry; unset values go as getELInvalidDouble().
        /// </summary>
        public int SetScreenConfig(DisplayGeometry display)
        {
            DisplayCameraPositionGeometry g = display.CustomGeometry;
            // Unset (null) geometry values go to the runtime as this sentinel.
            double invalid = ELRuntimeAPI.getELInvalidDouble();
            ELRuntimeAPI.ScreenConfig config = new ELRuntimeAPI.ScreenConfig
            {
                name = display.DisplayProperties.Name,
                isRemote = display.Tag == Owner.Remote,
                resolution = new Point2i(g.Resolution.Width, g.Resolution.Height),
                physicalSize = new Point2i(g.PhysicalSize.Width, g.PhysicalSize.Height),
                mmTrackerInFrontOfScreen = g.Depth ?? invalid,
                mmTrackerBelowScreen = g.Height ?? invalid,
                degAngle = g.Angle ?? invalid
            };
            // The log gets the nullable values as they are, so an unset height shows as empty, not
            // as the sentinel.
            return Call(nameof(ELRuntimeAPI.setScreenConfig), () => ELRuntimeAPI.setScreenConfig(config), config.name, g.Resolution, g.PhysicalSize, g.Height, g.Depth, g.Angle);
        }

        public List<UnlockedFeature> GetUnlockedFeatures()
        {
            // Keeps an empty array if the call throws before the out parameter is set. The return
            // code is ignored; only the features count.
            UnlockedFeature[] features = new UnlockedFeature[0];
            Call(nameof(ELRuntimeAPI.getUnlockedFeatures), () => ELRuntimeAPI.getUnlockedFeatures(out features));
            // A null array from the runtime gives an empty list, never null.
            return new List<UnlockedFeature>(features ?? new UnlockedFeature[0]);
        }

        /// <summary>
        /// Not reported: reporting logs through here.
        /// </summary>
        public void DoLog(LogLevel level, string message)
        {
            try
            {
                ELRuntimeAPI.doLog(level, message);
            }
            catch (Exception)
            {
                // the log itself failed: nowhere left to report it
            }
        }

        /// <summary>
        /// Not reported either, for the same reason as DoLog.
        /// </summary>
        public void AddCrashLog(CrashLogID id, string message)
        {
            try
            {
                ELRuntimeAPI.addCrashLog(id, message);
            }
            catch (Exception)
            {
                // the log itself failed: nowhere left to report it
            }
        }

        #endregion

        #region callback registration

        public int InitSampleCallback() => Call(nameof(ELRuntimeAPI.setSampleCallback), () => ELRuntimeAPI.setSampleCallback(HeadSampleCallback));
        public int InitClientStateEventCallback() => Call(nameof(ELRuntimeAPI.setClientStateCallback), () => ELRuntimeAPI.setClientStateCallback(ClientStateCallback));
        public int InitCalibrationCallbacks() => Call(nameof(ELRuntimeAPI.setCalibrationCallbacks), () => ELRuntimeAPI.setCalibrationCallbacks(CalibrationProcessCallback, CalibrationStateCallback));
        /// <summary>
        /// Validation reuses CalibrationProcessCallback, so its Start and NextPoint events reach
        /// the same SystemContainer handler as calibration's.
        /// </summary>
        public int InitValidationCallbacks() => Call(nameof(ELRuntimeAPI.setValidationCallbacks), () => ELRuntimeAPI.setValidationCallbacks(CalibrationProcessCallback));
        public int InitTrackingStateCallback() => Call(nameof(ELRuntimeAPI.setTrackingStateCallback), () => ELRuntimeAPI.setTrackingStateCallback(TrackingStateCallback));
        public int InitEyeImageCallback() => Call(nameof(ELRuntimeAPI.setEyeImageCallback), () => ELRuntimeAPI.setEyeImageCallback(EyeImageCallback));
        public int InitScreenConfigCallback() => Call(nameof(ELRuntimeAPI.setScreenConfigCallback), () => ELRuntimeAPI.setScreenConfigCallback(ScreenConfigCallback));
        public int InitDeviceEventCallback() => Call(nameof(ELRuntimeAPI.setDeviceEventCallback), () => ELRuntimeAPI.setDeviceEventCallback(DeviceEventCallback));
        public int InitLimitedBandwidthCallback() => Call(nameof(ELRuntimeAPI.setLimitedBandwidthCallback), () => ELRuntimeAPI.setLimitedBandwidthCallback(LimitedBandwidthCallback));

        #endregion

        #region callbacks (registered with the runtime)

        public void HeadSampleCallback(HeadSample sample)
        {
            try
            {
                // Every sample is logged with its data before any handling, so a sample that fails
                // further on is still in the log.
                OnRuntimeAPICall(APINotification.SampleCallback, nameof(HeadSampleCallback), new object[0], sample: sample);
                // A base point whose z equals the sentinel marks that eye as not tracked.
                double invalid = ELRuntimeAPI.getELInvalidDouble();
                HeadSampleEventArgs args = new HeadSampleEventArgs
                {
                    ValidSample = true,
                    Sample = sample,
                    TrackingLeftBase = sample.left.basePoint.z != invalid,
                    TrackingRightBase = sample.right.basePoint.z != invalid
                };
                // Statistics get every sample first. SystemContainer then passes on only about 30
                // a second, so the counters must not sit behind that limit.
                Analysis.DataContainer.Instance.AddSample(args);
                SystemContainer.Instance.HeadSampleNativeEventCallback(this, args);
            }
            catch (Exception e)
            {
                // Exceptions end here as reports and never return to the runtime's calling thread;
                // every callback below does the same.
                RaiseExceptionEvent(e);
            }
        }

        public void ClientStateCallback(ELRuntimeAPI.ClientInfoExport[] clients)
        {
            try
            {
                // A null array throws here and is only reported; no event is raised.
                OnRuntimeAPICall(APINotification.GeneralCallback, nameof(ClientStateCallback), new object[] { clients.Length });
                // The runtime's array is copied into a new list for the event.
                ClientConnectionEventArgs args = new ClientConnectionEventArgs { NumClients = clients.Length, ClientList = new List<ELRuntimeAPI.ClientInfoExport>(clients) };
                SystemContainer.Instance.ClientConnectionNativeEventCallback(this, args);
            }
            catch (Exception e)
            {
                RaiseExceptionEvent(e);
            }
        }

        /// <summary>
        /// Calibration and validation alike: Start with the grey level, NextPoint with the target.
        /// </summary>
        public void CalibrationProcessCallback(CalibrationState state, int bgGreylevel, Point2d point)
        {
            try
            {
                OnRuntimeAPICall(APINotification.GeneralCallback, nameof(CalibrationProcessCallback), new object[] { state, bgGreylevel, point.x, point.y });
                CalibrationProcessEventArgs args = new CalibrationProcessEventArgs { State = state, bgGreylevel = bgGreylevel, Point = point };
                SystemContainer.Instance.CalibrationProcessNativeEventCallback(this, args);
            }
            catch (Exception e)
            {
                RaiseExceptionEvent(e);
            }
        }

        public void CalibrationStateCallback(int calibrationMethod, int numAcceptedPointsLeft, int numAcceptedPointsRight)
        {
            try
            {
                OnRuntimeAPICall(APINotification.GeneralCallback, nameof(CalibrationStateCallback), new object[] { calibrationMethod, numAcceptedPointsLeft, numAcceptedPointsRight });
                CalibrationStateEventArgs args = new CalibrationStateEventArgs
                {
                    CalibrationMethod = calibrationMethod,
                    NumAcceptedPointsLeft = numAcceptedPointsLeft,
                    NumAcceptedPointsRight = numAcceptedPointsRight,
                    CalibrationDisplay = SystemContainer.Instance.GetCurrentRealDisplay()
                };
                SystemContainer.Instance.CalibrationStateNativeEventCallback(this, args);
            }
            catch (Exception e)
            {
                RaiseExceptionEvent(e);
            }
        }

        public void TrackingStateCallback(ELRuntimeAPI.TrackingStateInfo info)
        {
            try
            {
                // Only the mode is logged; the whole info goes on in the event.
                OnRuntimeAPICall(APINotification.GeneralCallback, nameof(TrackingStateCallback), new object[] { info.mode });
                SystemContainer.Instance.TrackingStateNativeEventCallback(this, new TrackingStateEventArgs { Info = info });
            }
            catch (Exception e)
            {
                RaiseExceptionEvent(e);
            }
        }

        public void EyeImageCallback(ELRuntimeAPI.EyeImageInfo image)
        {
            try
            {
                OnRuntimeAPICall(APINotification.GeneralCallback, nameof(EyeImageCallback), new object[] { image.cols, image.rows });
                SystemContainer.Instance.EyeImageNativeEventCallback(this, new EyeImageEventArgs { Info = image });
            }
            catch (Exception e)
            {
                RaiseExceptionEvent(e);
            }
        }

        public void ScreenConfigCallback(ELRuntimeAPI.ScreenConfig config)
        {
            try
            {
                // Only the name and the remote flag are logged.
                OnRuntimeAPICall(APINotification.GeneralCallback, nameof(ScreenConfigCallback), new object[] { config.name, config.isRemote });
                DisplaySetupEventArgs args = new DisplaySetupEventArgs
                {
                    Name = config.name,
                    isRemote = config.isRemote,
                    PhysicalSize = new Size(config.physicalSize.x, config.physicalSize.y),
                    Resolution = new Size(config.resolution.x, config.resolution.y),
                    mmTrackerInFrontOfScreen = config.mmTrackerInFrontOfScreen,
                    mmTrackerBelowScreen = config.mmTrackerBelowScreen,
                    Tag = DisplayChangeEventTag.Runtime
                };
                SystemContainer.Instance.ScreenConfigNativeEventCallback(this, args);
            }
            catch (Exception e)
            {
                RaiseExceptionEvent(e);
            }
        }

        /// <summary>
        /// The planned calibration method and sampling rate start as the device's defaults;
        /// SystemContainer puts the user's stored choices in their place.
        /// </summary>
        public void DeviceEventCallback(ELRuntimeAPI.DeviceState state, ELRuntimeAPI.DeviceInfo info)
        {
            try
            {
                OnRuntimeAPICall(APINotification.GeneralCallback, nameof(DeviceEventCallback), new object[] { state });
                // Null lists from the runtime become empty, so the IndexOf calls below give -1
                // instead of throwing.
                List<int> calibrationMethods = new List<int>(info.calibrationMethods ?? new int[0]);
                List<int> samplingRates = new List<int>(info.samplingRates ?? new int[0]);
                // Planned and default values start equal; SystemContainer may replace only the
                // planned ones.
                DeviceInformationEventArgs args = new DeviceInformationEventArgs
                {
                    InitializedLibrary = true,
                    InitializedDevice = state != ELRuntimeAPI.DeviceState.NoDevice,
                    CompanyName = info.companyName,
                    CustomerName = info.customerName,
                    ProductType = info.productType ?? Constants.NotAvailable,
                    ProductClass = info.productClass,
                    SerialNumber = info.serialNumber,
                    FirmwareMajorVersion = info.firmwareMajorVersion,
                    FirmwareMinorVersion = info.firmwareMinorVersion,
                    FirmwareRevision = info.firmwareRevision,
                    AvailableFirmwareMajorVersion = info.availableFirmwareMajorVersion,
                    AvailableFirmwareMinorVersion = info.availableFirmwareMinorVersion,
                    AvailableFirmwareRevision = info.availableFirmwareRevision,
                    DriverMajorVersion = info.driverMajorVersion,
                    DriverMinorVersion = info.driverMinorVersion,
                    CalibrationMethodList = calibrationMethods,
                    CalibrationMethod = info.calibrationMethodDefault,
                    CalibrationMethodIndex = calibrationMethods.IndexOf(info.calibrationMethodDefault),
                    CalibrationMethodDefault = info.calibrationMethodDefault,
                    CalibrationMethodIndexDefault = calibrationMethods.IndexOf(info.calibrationMethodDefault),
                    SamplingRateList = samplingRates,
                    SamplingRate = info.samplingRateDefault,
                    SamplingRateIndex = samplingRates.IndexOf(info.samplingRateDefault),
                    SamplingRateDefault = info.samplingRateDefault,
                    SamplingRateIndexDefault = samplingRates.IndexOf(info.samplingRateDefault),
                    ValidUntil = info.validUntil,
                    ValidLicense = info.validLicense,
                    ETSupport = info.etSupport,
                    IsDemoDevice = info.isDemoDevice,
                    SetupID = info.setupID,
                    mmBelowScreen = ValidOrNull(info.mmBelowScreen),
                    mmInfrontScreen = ValidOrNull(info.mmInfrontScreen),
                    degAngle = ValidOrNull(info.degAngle),
                    Tag = state switch
                    {
                        ELRuntimeAPI.DeviceState.Ready => DeviceInformationEventTag.Init,
                        ELRuntimeAPI.DeviceState.LicenseExpired => DeviceInformationEventTag.InitExpired,
                        ELRuntimeAPI.DeviceState.ServerOutdated => DeviceInformationEventTag.InitServerOutdated,
                        ELRuntimeAPI.DeviceState.Unlicensed => DeviceInformationEventTag.InitUnlicensed,
                        ELRuntimeAPI.DeviceState.LimitedBandwidth => DeviceInformationEventTag.InitLimitedBandwidth,
                        _ => DeviceInformationEventTag.Deinit
                    }
                };
                SystemContainer.Instance.DeviceInformationNativeEventCallback(this, args);
            }
            catch (Exception e)
            {
                RaiseExceptionEvent(e);
            }
        }

        public void LimitedBandwidthCallback()
        {
            try
            {
                OnRuntimeAPICall(APINotification.GeneralCallback, nameof(LimitedBandwidthCallback), new object[0]);
                SystemContainer.Instance.LimitedBandwidthNativeEventCallback(this, new LimitedBandwidthEventArgs());
            }
            catch (Exception e)
            {
                RaiseExceptionEvent(e);
            }
        }

        /// <summary>
        /// Exact comparison with the runtime's sentinel; any other value, however close to it, is
        /// kept.
        /// </summary>
        internal static double? ValidOrNull(double value) => value == ELRuntimeAPI.getELInvalidDouble() ? (double?)null : value;

        #endregion
    }
}
