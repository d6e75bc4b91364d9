using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using Microsoft.Win32;
using DisplayNativeEventArgs = TalnoLia.Events.DisplayNativeEventArgs;
using ExceptionEventArgs = TalnoLia.Events.ExceptionEventArgs;
using static TalnoLia.Helper.HelperFunctions;

namespace TalnoLia.OperationSystem
{
    /// <summary>
    /// Singleton that sends the full list of screens once when it is built and again on every
    /// display settings change.
    /// </summary>
    public class DisplayListener
    {
        #region static members

        private static readonly object SyncObj = new object();
        private static DisplayListener _displayListener = null;

        #endregion

        public enum DeviceCap : int
        {
            DRIVERVERSION = 0,
            TECHNOLOGY = 2,
            HORZSIZE = 4,
            VERTSIZE = 6,
            HORZRES = 8,
            VERTRES = 10,
            BITSPIXEL = 12,          // color bits per pixel
            PLANES = 14,
            NUMBRUSHES = 16,
            NUMPENS = 18,
            NUMMARKERS = 20,
            NUMFONTS = 22,
            NUMCOLORS = 24,
            PDEVICESIZE = 26,
            CURVECAPS = 28,
            LINECAPS = 30,
            POLYGONALCAPS = 32,
            TEXTCAPS = 34,
            CLIPCAPS = 36,
            RASTERCAPS = 38,
            ASPECTX = 40,
            ASPECTY = 42,
            ASPECTXY = 44,
            SHADEBLENDCAPS = 45,

            LOGPIXELSX = 88,
            LOGPIXELSY = 90,

            SIZEPALETTE = 104,
            NUMRESERVED = 106,
            COLORRES = 108,
            PHYSICALWIDTH = 110,   // raw device width
            PHYSICALHEIGHT = 111, // raw device height
            PHYSICALOFFSETX = 112,   // raw device x offset
            PHYSICALOFFSETY = 113,   // raw device y offset
            SCALINGFACTORX = 114,
            SCALINGFACTORY = 115,
            VREFRESH = 116,
            DESKTOPVERTRES = 117,
            DESKTOPHORZRES = 118,
            BLTALIGNMENT = 119,
        }

        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }

        /// <summary>
        /// Win32 gdi Displayinformation
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Win32 gdi for additional displayinformation - refresh
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateDC")]
        private static extern IntPtr Win32CreateDC(string lpwszDriver, string lpwszDevice, string lpwszOutput, IntPtr lpInitData);

        /// <summary>
        /// Win32 gdi: releases a device context made by CreateDC
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        /// <summary>
        /// Win32 user for additional displayinformation - refresh
        /// </summary>
        [DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags);

        /// <summary>
        /// Win32 user for additional displayinformation - refresh
        /// </summary>
        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);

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

        #region display

        private event EventHandler<DisplayNativeEventArgs> DisplayEvent;
        private void OnDisplayEvent(DisplayNativeEventArgs e)
        {
            DisplayEvent?.Invoke(this, e);
        }

        private void OnDisplayEvent(List<DisplayCore> e)
        {
            var args = new DisplayNativeEventArgs
            {
                DisplayList = e
            };
            DisplayEvent?.Invoke(this, args);
        }

        #endregion display

        #endregion events

        /// <summary>
        /// The body is empty. Calling it through Instance is what builds the listener.
        /// </summary>
        public void Create()
        {

        }

        /// <summary>
        /// Singleton Zugriff über die statische Variable <see cref="_displayListener"/>
        /// </summary>
        public static DisplayListener Instance
        {
            get
            {
                lock (SyncObj)
                {
                    // The first access builds the instance under the lock, which subscribes the
                    // handlers and sends the first screen report. Later calls return the same
                    // instance.
                    return _displayListener ?? (_displayListener = new DisplayListener());
                }
            }
        }

        /// <summary>
        /// Initialisiert eine Neue Instanz der <see cref="T:TalnoLia.OperationSystem.DisplayListener" />
        /// Konstruktor
        /// </summary>
        public DisplayListener()
        {
            try
            {
                // ExceptionEvent is subscribed first so that a failure in any later step of this
                // constructor can still be reported.
                ExceptionEvent += LoggingContainer.Instance.ExceptionCallback;
                DisplayEvent += SystemContainer.Instance.DisplayNativEventCallback;
                // SystemEvents holds this handler in a static event and nothing here removes it,
                // so the instance lives as long as the process.
                SystemEvents.DisplaySettingsChanged += Display_SettingsChanged;

                // The first report is sent now so the receiver has screen data before any settings
                // change happens.
                var displayList = Request();
                OnDisplayEvent(displayList);
            }
            catch (Exception exception)
            {
                OnExceptionEvent(exception);
            }
        }

        /// <summary>
        /// Callback Methode für DisplaySettingsChanged
        /// </summary>
        private void Display_SettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // Every change rereads all screens and sends a whole new list, not only what
                // changed.
                var displayList = Request();
                OnDisplayEvent(displayList);
            }
            catch (Exception exception)
            {
                OnExceptionEvent(exception);
            }
        }

        /// <summary>
        /// Füllt die Liste der <see cref="DisplayCore"/>
        /// </summary>
        /// <returns>List</returns>
        private List<DisplayCore> FillScreens()
        {
            // If Screen.AllScreens is empty, the list stays empty and is still returned.
            var returnList = new List<DisplayCore>();
            var screens = Screen.AllScreens;

            foreach (var screen in screens)
            {
                //Physikalische Auflösung
                var hdcScreen = Win32CreateDC(screen.DeviceName, screen.DeviceName, null, IntPtr.Zero);
                // HORZSIZE and VERTSIZE are in millimetres. For example, 527 × 296 mm is 20.75 ×
                // 11.65 in, which gives a diagonal of about 23.8 in.
                var width = GetDeviceCaps(hdcScreen, Convert.ToInt32(DeviceCap.HORZSIZE));
                var height = GetDeviceCaps(hdcScreen, Convert.ToInt32(DeviceCap.VERTSIZE));
                var diagonalInch = Math.Sqrt((width / 25.4 * (width / 25.4)) + (height / 25.4 * (height / 25.4)));
                // DESKTOPHORZRES and DESKTOPVERTRES give the real pixel size even when
                // Screen.Bounds is scaled for a process that is not DPI aware.
                var desktopWidth = GetDeviceCaps(hdcScreen, Convert.ToInt32(DeviceCap.DESKTOPHORZRES));
                var desktopHeight = GetDeviceCaps(hdcScreen, Convert.ToInt32(DeviceCap.DESKTOPVERTRES));
                DeleteDC(hdcScreen);

                //Dpi
                var monitorFromPoint = new Point
                {
                    X = screen.Bounds.Left + 1,
                    Y = screen.Bounds.Top + 1
                };

                // 0x00000002 //from win api - MONITOR_DEFAULTTONEAREST     
                var monitorPointer = MonitorFromPoint(monitorFromPoint, 2);
                DpiType dpiType = DpiType.Effective;
                // Effective DPI follows the user's scaling setting. Shcore's GetDpiForMonitor
                // needs Windows 8.1 or later.
                GetDpiForMonitor(monitorPointer, dpiType, out var dpiX, out var dpiY);
                var dpiScaling = Convert.ToInt32(dpiX);

                var display = new DisplayCore
                {
                    Bounds = screen.Bounds,
                    WorkingArea = screen.WorkingArea,
                    Primary = screen.Primary,
                    Bpp = screen.BitsPerPixel,
                    Name = screen.DeviceName,
                    PhysicalSize = new Size(width, height),
                    DiagonalInch = diagonalInch,
                    Resolution = new Size(desktopWidth, desktopHeight),
                    Dpi = dpiScaling,
                    DpiScale = ((double)dpiScaling / 96)
                };
                returnList.Add(display);
            }

            return returnList;
        }

        /// <summary>
        /// Diese Methode gibt eine Liste der angeschlossenen Displays
        /// </summary>
        /// <returns>List DisplayCore</returns>
        private List<DisplayCore> Request()
        {
            return FillScreens();
        }
    }
}
