using System;
using System.IO;

namespace TalnoLia.OperationSystem
{
    public static class DevelopmentKeys
    {
        public const string VendorID = "35D7";
        public const string ProductID = "0001";
    }
}

namespace OperationSystem
{
    public static class LocationKeys
    {
        public static readonly string CalibrationRecordingFeatureStorageLocation =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalnoLia", "CalibrationRecordings");
    }
}
