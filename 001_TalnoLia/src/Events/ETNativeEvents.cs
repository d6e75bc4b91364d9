/*
 * Small event payloads: UDP send and listen endpoints, single chosen values such as display index,
 * calibration method or sampling rate, start parameters for calibration and validation, software
 * update results, an on/off toggle and a bundle of settings to store.
 */
using System;

namespace TalnoLia.Events
{
    [Serializable]
    public class UDPConnectionNativeUserEvent : EventArgs
    {
        public UDPCommunicationEventTag Tag;
        public string SendIP;
        public int SendPort;
        public string ListenIP;
        public int ListenPort;
    }
    [Serializable]
    public class DisplayIndexEventArgs : EventArgs
    {
        public int Index;

    }
    [Serializable]
    public class CalibrationMethodEventArgs : EventArgs
    {
        public int CalibrationMethod;
    }

    [Serializable]
    public class SamplingRateEventArgs : EventArgs
    {
        public int SamplingRate;
    }

    public class CalibrationStartEventArgs : EventArgs
    {
        public int PointCount;
        public int bgGreylevel;
    }

    public class ValidationStartEventArgs : EventArgs
    {
        public int bgGreylevel;
    }

    /// <summary>
    /// Versions, flag and error all travel as plain strings; nothing here parses or compares them.
    /// </summary>
    public class SoftwareUpdateEventArgs : EventArgs
    {
        public string installedVersion;
        public string latestVersion;
        public string updateFlag;
        public string errorString;
    }

    public class ToggleEventArgs : System.EventArgs
    {
        public bool Active;
    }
    public class StoragableSettingsEventArgs : EventArgs
    {
        public int SamplingRate;
        public int CalibrationMethod;
        public String DisplayName;
    }

}
