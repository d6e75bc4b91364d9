namespace TalnoLia.OperationSystem
{
    /// <summary>
    /// WMI queries and the pieces of a USB device id such as USB\VID_35D7&amp;PID_0001\SERIAL.
    /// </summary>
    public static class Encryption
    {
        public static string USBConnectionEvent() { return "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity' AND TargetInstance.DeviceID LIKE 'USB%'"; }
        public static string DeviceRemovedEvent() { return "SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity' AND TargetInstance.DeviceID LIKE 'USB%'"; }
        public static string TARGET_INSTANCE() { return "TargetInstance"; }
        public static string DEVICE_ID() { return "DeviceID"; }
        public static string SPLITTER_1() { return @"\"; }
        public static string SPLITTER_2() { return "&"; }
        public static string SPLITTER_3() { return "_"; }
        public static string SPLITTER_4() { return "#"; }
        public static string VID() { return "VID"; }
        public static string PID() { return "PID"; }
    }

    public class HardwareEvent
    {
        public int VendorId;
        public int ProductId;
        public string SerialNumber;
    }
}
