using System;
using System.Globalization;
using System.Linq;
using System.Management;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;
using ExceptionEventArgs = TalnoLia.Events.ExceptionEventArgs;
using static TalnoLia.Helper.HelperFunctions;

namespace TalnoLia.OperationSystem
{
    /// <summary>
    /// Singleton that watches USB insertion and removal through two WMI queries. It reports only
    /// the two vendor/product pairs below.
    /// </summary>
    public class USBListener
    {
        #region static members

        private static readonly object Synclock = new object();
        private static USBListener _usbListener = null;

        #endregion

        #region events

        #region exceptions

        private event EventHandler<ExceptionEventArgs> ExceptionEvent;
        private void OnExceptionEvent(ExceptionEventArgs e)
        {
            ExceptionEvent?.Invoke(this, e);
        }

        private void OnExceptionEvent(Exception e)
        {
            var exceptionArgs = new ExceptionEventArgs
            {
                Exc = e,
                Method = GetMethodName()
            };
            ExceptionEvent?.Invoke(this, exceptionArgs);
        }

        #endregion exceptions

        #region usb

        private event EventHandler<USBConnectionEventArgs> USBConnectionEvent;
        private void OnUSBConnectionEvent(USBConnectionEventArgs e)
        {
            USBConnectionEvent?.Invoke(this, e);
        }

        #endregion usb

        #endregion events

        public void Create()
        {

        }

        /// <summary>
        /// Singleton Zugriff über die statische Variable <see cref="_usbListener"/>
        /// </summary>
        public static USBListener Instance
        {
            get
            {
                lock (Synclock)
                {
                    return _usbListener ?? (_usbListener = new USBListener());
                }
            }
        }

        public USBListener()
        {
            try
            {
                // ExceptionEvent is subscribed first so later failures can be reported. If the
                // first watcher fails to start, the removal watcher is never created.
                ExceptionEvent += LoggingContainer.Instance.ExceptionCallback;
                USBConnectionEvent += SystemContainer.Instance.USBNativeEventCallback;

                var wqlConnected = Encryption.USBConnectionEvent();
                var connectedWatcher = new ManagementEventWatcher(wqlConnected);
                connectedWatcher.EventArrived += DeviceInsertedEvent;
                // After Start, EventArrived runs on a WMI worker thread, not on the thread that
                // called the constructor.
                connectedWatcher.Start();

                var wqlRemoved = Encryption.DeviceRemovedEvent();
                var removeWatcher = new ManagementEventWatcher(wqlRemoved);
                removeWatcher.EventArrived += DeviceRemovedEvent;
                removeWatcher.Start();
            }
            catch (Exception exception)
            {
                OnExceptionEvent(exception);
            }
        }

        /// <summary>
        /// Callback Methode für USBConnectionEvent
        /// </summary>
        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            HardwareEvent hardwareEvent = HardwareEventHandler(e);
            // && binds tighter than ||, so the device must match one full pair. The IDs are
            // decimal forms of the hex values parsed below; for example, 13783 is 0x35D7.
            if (hardwareEvent.VendorId == 13783 && hardwareEvent.ProductId == 1 || hardwareEvent.VendorId == 6558 && hardwareEvent.ProductId == 37903)
            {
                USBConnectionEventArgs args = new USBConnectionEventArgs
                {
                    IsConnection = true,
                    vendorId = hardwareEvent.VendorId,
                    productId = hardwareEvent.ProductId,
                    SerialNumber = hardwareEvent.SerialNumber
                };
                OnUSBConnectionEvent(args);
            }
        }

        /// <summary>
        /// Callback Methode für USBConnectionEvent
        /// </summary>
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            HardwareEvent hardwareEvent = HardwareEventHandler(e);
            // Same filter as for insertion, but reported with IsConnection false.
            if (hardwareEvent.VendorId == 13783 && hardwareEvent.ProductId == 1 || hardwareEvent.VendorId == 6558 && hardwareEvent.ProductId == 37903)
            {
                USBConnectionEventArgs args = new USBConnectionEventArgs
                {
                    IsConnection = false,
                    vendorId = hardwareEvent.VendorId,
                    productId = hardwareEvent.ProductId,
                    SerialNumber = hardwareEvent.SerialNumber
                };
                OnUSBConnectionEvent(args);
            }
        }

        /// <summary>
        /// Extraktion des USB-Event in Informationen 
        /// </summary>
        private HardwareEvent HardwareEventHandler(EventArrivedEventArgs e)
        {
            // This object is returned even when parsing fails, with only the fields set before the
            // exception.
            var hardwareEvent = new HardwareEvent();
            try
            {
                ManagementBaseObject managementBaseObject = (ManagementBaseObject)e.NewEvent[Encryption.TARGET_INSTANCE()];
                object instanceValue = managementBaseObject[Encryption.DEVICE_ID()];
                // StringSplitOptions.None keeps empty entries, so each marker is still followed by
                // its own value.
                string[] identifier = instanceValue.ToString().Split(new[] { Encryption.SPLITTER_1(), Encryption.SPLITTER_2(), Encryption.SPLITTER_3(), Encryption.SPLITTER_4() }, StringSplitOptions.None);

                var vidIndex = Array.IndexOf(identifier, Encryption.VID());
                if (vidIndex > -1)
                {
                    // If the VID marker is the last token, this index is out of range. The
                    // exception is caught and reported below.
                    string deviceVid = identifier[vidIndex + 1];
                    // The value is parsed as hex, so "35D7" gives 13783. Text that is not hex
                    // throws FormatException.
                    hardwareEvent.VendorId = int.Parse(deviceVid, NumberStyles.HexNumber);
                }

                var pidIndex = Array.IndexOf(identifier, Encryption.PID());
                if (pidIndex > -1)
                {
                    string devicePid = identifier[pidIndex + 1];
                    hardwareEvent.ProductId = int.Parse(devicePid, NumberStyles.HexNumber);
                }

                if (pidIndex > -1 && vidIndex > -1)
                {
                    // The serial is the last token and is set only when both IDs were found.
                    hardwareEvent.SerialNumber = identifier.Last();
                }
            }
            catch (Exception exception)
            {
                // Exceptions are reported, not rethrown, so the callers' filters still run on the
                // partly filled object.
                OnExceptionEvent(exception);
            }

            return hardwareEvent;
        }
    }
}
