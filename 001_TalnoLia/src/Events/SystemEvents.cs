using System;

namespace TalnoLia.Events
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exc;
        public string Method;
    }

    public class RawKeyEventArgs : EventArgs
    {
        public int VKCode;
        public bool IsSysKey;

        public RawKeyEventArgs(int vkCode, bool isSysKey)
        {
            VKCode = vkCode;
            IsSysKey = isSysKey;
        }
    }

    public class USBConnectionEventArgs : EventArgs
    {
        public bool IsConnection;
        public int vendorId;
        public int productId;
        public string SerialNumber;
    }

    public class DisconnectClientEventArgs : EventArgs
    {
        public int ClientID;
    }
}
