using TalnoLia.API;
using System;
using System.Collections.Generic;

namespace TalnoLia.Events
{
    /// <summary>
    /// Marked Serializable, so every field type here must also be serializable or serialization of
    /// the whole object fails.
    /// </summary>
    [Serializable]
    public class DeviceInformationEventArgs : EventArgs
    {
        //initialization states, create different Messages depending on initialization states
        // device library needed from device native component
        public bool InitializedLibrary;
        // initialization of device works set by device native component
        public bool InitializedDevice;

        public string CompanyName;
        public string CustomerName;
        public string ProductType;
        public string ProductClass;
        public string SerialNumber;
        public int FirmwareMajorVersion;
        public int FirmwareMinorVersion;
        public int FirmwareRevision;
        public int AvailableFirmwareMajorVersion;
        public int AvailableFirmwareMinorVersion;
        public int AvailableFirmwareRevision;
        public int DriverMajorVersion;
        public int DriverMinorVersion;

        public List<int> CalibrationMethodList; // calibration methods available
        public int CalibrationMethod; // actual planned calibration method
        /// <summary>
        /// Index of the planned method within CalibrationMethodList, kept alongside the method
        /// value so both must be updated together.
        /// </summary>
        public int CalibrationMethodIndex; // actual planned calibration method

        public int CalibrationMethodDefault;
        public int CalibrationMethodIndexDefault;

        public List<int> SamplingRateList; // Sampling rates available
        public int SamplingRate; // actual planned sampling rate
        /// <summary>
        /// Index of the planned rate within SamplingRateList; keep it consistent with SamplingRate
        /// when either changes.
        /// </summary>
        public int SamplingRateIndex; // actual planned sampling rate

        public int SamplingRateDefault;
        public int SamplingRateIndexDefault;

        /// <summary>
        /// Interpreted as local time, so compare it against local rather than UTC clock values.
        /// </summary>
        public DateTime ValidUntil; // license (local time)
        public bool ValidLicense;

        public int ETSupport;

        public int IsDemoDevice;
        public int SetupID;
        
        /// <summary>
        /// Nullable placement values; null means the tracker position is not known rather than zero
        /// millimetres.
        /// </summary>
        public double? mmBelowScreen;
        public double? mmInfrontScreen;
        public double? degAngle;

        public DeviceInformationEventTag Tag;
    }

    public class ClientConnectionEventArgs : EventArgs
    {
        public int NumClients;
        /// <summary>
        /// Holds the connected clients; NumClients is a separate field and is not derived from this
        /// list.
        /// </summary>
        public List<ELRuntimeAPI.ClientInfoExport> ClientList;
    }

    public class RuntimeAPICallEventArgs : EventArgs
    {
        public APINotification Notifier;
        public string Function;
        public List<string> Parameter;
        public int ReturnValue;
        /// <summary>
        /// Carries the failure of the reported call, if any, alongside its return value.
        /// </summary>
        public Exception Exc;
        public ELRuntimeAPIDataStructures.HeadSample Sample;
    }
}
