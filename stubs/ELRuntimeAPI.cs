// Stand-in for the eye tracker's runtime (ELRuntimeAPI), which belongs to the device and is not
// part of this repository. No device is attached to it: initialising reports that no device is
// there, calls that need a device return EL_NO_DEVICE, and it holds no licence. It only lets
// TalnoLia build and run; the data a real runtime sends is fed to ELRuntimeApiHandler's callbacks.
using System;
using System.Diagnostics;

namespace TalnoLia.API
{
    public class ELRuntimeAPI
    {
        #region return codes

        public const int EL_OK = 0;
        public const int EL_NO_DEVICE = 2;

        #endregion

        #region structures

        public struct ClientInfoExport
        {
            public int id;
            public string name;
            public bool isElet;
            public bool trackingRequested;
        }

        /// <summary>
        /// mode is the index of the sampling rate in use, negative while not tracking. Distances in
        /// mm, fields of view in radians.
        /// </summary>
        public struct TrackingStateInfo
        {
            public int mode;
            public double nearWorkingDistance, farWorkingDistance;
            public double cameraHorizontalFOV, cameraVerticalFOV;
        }

        public struct EyeImageInfo
        {
            public int cols, rows, byteSize;
            public IntPtr data;
        }

        /// <summary>
        /// A display's setup as the runtime holds it; unknown values are getELInvalidDouble().
        /// </summary>
        public struct ScreenConfig
        {
            public string name;
            public bool isRemote;
            public ELRuntimeAPIDataStructures.Point2i resolution, physicalSize;
            public double mmTrackerInFrontOfScreen, mmTrackerBelowScreen, degAngle;
        }

        public enum DeviceState
        {
            Ready,
            LicenseExpired,
            ServerOutdated,
            Unlicensed,
            LimitedBandwidth,
            NoDevice
        }

        /// <summary>
        /// Unknown placement values are getELInvalidDouble().
        /// </summary>
        public struct DeviceInfo
        {
            public string companyName, customerName, productType, productClass, serialNumber;
            public int firmwareMajorVersion, firmwareMinorVersion, firmwareRevision;
            public int availableFirmwareMajorVersion, availableFirmwareMinorVersion, availableFirmwareRevision;
            public int driverMajorVersion, driverMinorVersion;
            public int[] calibrationMethods;
            public int calibrationMethodDefault;
            public int[] samplingRates;
            public int samplingRateDefault;
            public DateTime validUntil;
            public bool validLicense;
            public int etSupport, isDemoDevice, setupID;
            public double mmBelowScreen, mmInfrontScreen, degAngle;
        }

        #endregion

        #region callbacks

        public delegate void SampleCallback(ELRuntimeAPIDataStructures.HeadSample sample);
        public delegate void ClientStateCallback(ClientInfoExport[] clients);
        public delegate void CalibrationProcessCallback(ELRuntimeAPIDataStructures.CalibrationState state, int bgGreylevel, ELRuntimeAPIDataStructures.Point2d point);
        public delegate void CalibrationStateCallback(int calibrationMethod, int numAcceptedPointsLeft, int numAcceptedPointsRight);
        public delegate void TrackingStateCallback(TrackingStateInfo info);
        public delegate void EyeImageCallback(EyeImageInfo image);
        public delegate void ScreenConfigCallback(ScreenConfig config);
        public delegate void DeviceEventCallback(DeviceState state, DeviceInfo info);
        public delegate void LimitedBandwidthCallback();

        private static DeviceEventCallback deviceEventCallback;

        public static int setSampleCallback(SampleCallback callback) => EL_OK;
        public static int setClientStateCallback(ClientStateCallback callback) => EL_OK;
        public static int setCalibrationCallbacks(CalibrationProcessCallback process, CalibrationStateCallback state) => EL_OK;
        public static int setValidationCallbacks(CalibrationProcessCallback process) => EL_OK;
        public static int setTrackingStateCallback(TrackingStateCallback callback) => EL_OK;
        public static int setEyeImageCallback(EyeImageCallback callback) => EL_OK;
        public static int setScreenConfigCallback(ScreenConfigCallback callback) => EL_OK;
        public static int setLimitedBandwidthCallback(LimitedBandwidthCallback callback) => EL_OK;

        public static int setDeviceEventCallback(DeviceEventCallback callback)
        {
            deviceEventCallback = callback;
            return EL_OK;
        }

        #endregion

        #region calls

        public static double getELInvalidDouble() => double.MinValue;

        /// <summary>
        /// Reports through the device callback that no device is there.
        /// </summary>
        private static int ReportNoDevice()
        {
            double invalid = getELInvalidDouble();
            deviceEventCallback?.Invoke(DeviceState.NoDevice, new DeviceInfo { mmBelowScreen = invalid, mmInfrontScreen = invalid, degAngle = invalid });
            return EL_NO_DEVICE;
        }

        public static int init(int vendorId, int productId) => ReportNoDevice();
        public static int deinit() => ReportNoDevice();
        public static int requestDeviceInformation() => ReportNoDevice();

        public static int startTracking(int samplingRate) => EL_NO_DEVICE;
        public static int stopTracking() => EL_NO_DEVICE;
        public static int stopCalibrationValidation() => EL_NO_DEVICE;
        public static int startDumpHeadSamples() => EL_NO_DEVICE;
        public static int stopDumpHeadSamples() => EL_NO_DEVICE;
        public static int setCalibrationMethod(int calibrationMethod) => EL_NO_DEVICE;
        public static int setScreenConfig(ScreenConfig config) => EL_NO_DEVICE;
        public static int updateFirmware() => EL_NO_DEVICE;
        public static int writeEEPROM(int samplingRate) => EL_NO_DEVICE;
        public static int setEnableRemote(bool enabled) => EL_NO_DEVICE;
        public static int setUDPConnection(string listenIP, int listenPort, string sendIP, int sendPort) => EL_NO_DEVICE;
        public static int disconnectClient(int clientID) => EL_NO_DEVICE;
        public static int setFeatureEnabled(ELRuntimeAPIDataStructures.Feature feature, bool enabled) => EL_NO_DEVICE;

        /// <summary>
        /// No licence, so no feature is unlocked.
        /// </summary>
        public static int getUnlockedFeatures(out ELRuntimeAPIDataStructures.UnlockedFeature[] features)
        {
            features = new ELRuntimeAPIDataStructures.UnlockedFeature[0];
            return EL_NO_DEVICE;
        }

        public static int doLog(ELRuntimeAPIDataStructures.LogLevel level, string message)
        {
            Trace.WriteLine(level + ": " + message);
            return EL_OK;
        }

        public static int addCrashLog(ELRuntimeAPIDataStructures.CrashLogID id, string message) => EL_OK;

        #endregion
    }
}
