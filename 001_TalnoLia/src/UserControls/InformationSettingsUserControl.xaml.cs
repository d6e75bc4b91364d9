/*
 * Shows system, software, firmware, driver, device and license details in a WPF settings panel,
 * and colors and reveals the update and license indicators according to the device state.
 * Device-information, tracking-state and software-update events from SystemContainer's singleton
 * are marshalled onto the UI thread before any control is touched. Each device-information event
 * first resets every section to a neutral white, hidden state and then applies highlights that
 * depend on its tag. The software-update flag and latest version are kept in fields so later
 * device events can reapply the update highlight. Helper methods open centered modal update
 * windows, build support mail text and copy the panel text or a screenshot of the main window to
 * the clipboard.
 */
using TalnoLia.API;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;
using TalnoLia.UserControls;
using TalnoLia.WindowControls;
using OperationSystem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ExceptionEventArgs = TalnoLia.Events.ExceptionEventArgs;

namespace TalnoLia.UserControls
{
    /// <summary>
    /// Interaction logic for InformationSettingsUserControl.xaml
    /// </summary>
    public partial class InformationSettingsUserControl : UserControl
    {
        /// <summary>
        /// Private event that routes caught or reported errors to the logging callback attached in
        /// the constructor.
        /// </summary>
        event EventHandler<ExceptionEventArgs> exceptionNotification;

        void ExceptionNotification(ExceptionEventArgs e)
        {
            exceptionNotification?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps a raw exception with the calling method's name from HelperFunctions.GetMethodName,
        /// so callers in catch blocks need not build the args themselves.
        /// </summary>
        void ExceptionNotification(Exception e)
        {
            ExceptionEventArgs args = new ExceptionEventArgs
            {
                Exc = e,
                Method = HelperFunctions.GetMethodName()
            };
            exceptionNotification?.Invoke(this, args);
        }

        /// <summary>
        /// Win32 call that fills a RECT with the window's outer bounds in physical screen pixels;
        /// GetWindowPosition converts them to WPF units.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        /// <summary>
        /// Sequential layout keeps the four ints in the order the native RECT uses, so the out
        /// parameter maps field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Returns the DPI for the window's monitor; 96 corresponds to 100% scaling and serves as
        /// the divisor in GetWindowPosition.
        /// </summary>
        [DllImport("User32.dll")]
        static extern uint GetDpiForWindow(IntPtr hwnd);

        /// <summary>
        /// Concrete delegate type for Dispatcher.BeginInvoke, which takes a Delegate and cannot
        /// accept a bare lambda.
        /// </summary>
        private delegate void UpdateDelegate();

        /// <summary>
        /// Set only by PerformSoftwareUpdateAvailable and never cleared here, so once an update is
        /// reported every later device event reapplies the green update state.
        /// </summary>
        bool isForceUpdateRecommended = false;
        /// <summary>
        /// Stays NotAvailable until a software-update event delivers a version; InitServerOutdated
        /// shows whatever this holds at that point.
        /// </summary>
        string latestSoftwareVersion = Constants.NotAvailable;

        /// <summary>
        /// Brushes are resolved once when the control is constructed; the `as` cast gives null if a
        /// resource key is missing or is not a Brush.
        /// </summary>
        Brush greenBrush = Application.Current.Resources["GreenForeground"] as Brush;
        Brush whiteBrush = Application.Current.Resources["WhiteForeground"] as Brush;
        Brush redBrush = Application.Current.Resources["RedForeground"] as Brush;

        /// <summary>
        /// Kept in a field so the same delegate instance can be detached with -=; a fresh lambda
        /// each time would not compare equal and would never be removed. The target methods are
        /// static because a field initializer cannot reference instance members.
        /// </summary>
        MouseButtonEventHandler firmwareIndicatorClickHandler = (sender, e) => ShowFirmwareOperationWindow();
        MouseButtonEventHandler softwareIndicatorClickHandler = (sender, e) => ShowSWOperationWindow();

        public InformationSettingsUserControl()
        {
            InitializeComponent();

            // Connect the error event before subscribing to system events, so failures in the
            // first handlers already reach the log.
            exceptionNotification += LoggingContainer.Instance.ExceptionCallback;

            // SystemContainer may raise these from other threads; each handler goes through a
            // Process method that checks dispatcher access.
            SystemContainer.Instance.DeviceInformationChangeDetected += OnDeviceInformationChangeDetected;
            SystemContainer.Instance.TrackingStateChangeDetected += OnTrackingStateChangeDetected;
            SystemContainer.Instance.SoftwareUpdateAvailable += OnSoftwareUpdateAvailable;
        }

        void OnDeviceInformationChangeDetected(object sender, DeviceInformationEventArgs e)
        {
            ProcessDeviceInformationChange(e);
        }


        /// <summary>
        /// Runs the update directly when already on the UI thread, otherwise queues it at Normal
        /// priority and returns at once.
        /// </summary>
        void ProcessDeviceInformationChange(DeviceInformationEventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    // With BeginInvoke the try only covers the queueing; an exception thrown later
                    // inside PerformDeviceInformationChange occurs on the UI thread outside this
                    // catch.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateDelegate(() => PerformDeviceInformationChange(e)));
                }
                else
                {
                    PerformDeviceInformationChange(e);
                }
            }
            catch (Exception exc)
            {
                ExceptionNotification(exc);
            }
        }

        private void OnForceUpdateHyperlinkClick(object sender, RoutedEventArgs e)
        {
            // Builds a launch of the updater located through
            // SystemContainer.FindUpdaterInUninstall, passing Constants.NotAvailable as its
            // argument text.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = SystemContainer.FindUpdaterInUninstall(),
                Arguments = Constants.NotAvailable,
                UseShellExecute = false,
                CreateNoWindow = false
            };

            try
            {
                Process.Start(psi);
                // The application shuts down only after Process.Start returned without throwing,
                // so a failed or cancelled launch leaves the program running.
                Application.Current.Shutdown();
            }
            catch (Win32Exception)
            {
                // pressed cancel do nothing
            }
        }

        /// <summary>
        /// Order matters: the Format* calls reset colors, visibility, tooltips and click handlers
        /// to neutral, and the switch then applies tag-specific highlights on top; swapping them
        /// would let the resets erase the highlights.
        /// </summary>
        void PerformDeviceInformationChange(DeviceInformationEventArgs e)
        {
            lb_Information.Content = SystemContainer.Instance.GetSystemInfo();
            lbl_Copyright.Content = SystemContainer.Instance.GetCopyrightInfo();
            lbl_SoftwareVersionContent.Content = SystemContainer.Instance.GetSoftwareVersionInfo();

            // Hidden by default; only the Init and InitExpired tags show it again.
            DisableEEPROMUpdateButton();

            FormatFirmwareInformation(e);
            FormatSoftwareVersionControl(e);
            FormatDriverInformation(e);
            FormatDeviceInformationControl(e);
            FormatLicenseInformationControl(e);

            // Every tag except InitServerOutdated reapplies the green software-update state when
            // an update was reported earlier, since FormatSoftwareVersionControl just cleared it.
            switch (e.Tag)
            {
                case DeviceInformationEventTag.Init:

                    if (isForceUpdateRecommended)
                    {
                        FormatSoftwareUpdateAvailableControl(latestSoftwareVersion);
                    }

                    EnableEEPROMUpdateButton();

                    // TimeSpan.Days truncates toward zero: 29 days 23 hours gives 29 and passes
                    // the check below, while 12 hours gives 0 and does not.
                    TimeSpan diff = e.ValidUntil - DateTime.Now;

                    // The update message is built from the available major and minor numbers,
                    // whereas the comparison uses the revision fields.
                    if (e.FirmwareRevision < e.AvailableFirmwareRevision)
                    {
                        string message = string.Format(Constants.FirmwareVersion, e.AvailableFirmwareMajorVersion, e.AvailableFirmwareMinorVersion);
                        FormatFirmwareUpdateAvailableControl(message);
                    }

                    // Only strictly between 0 and 30 whole days left shows the green warning;
                    // exactly 30 days or an already passed date keeps the neutral license state.
                    if (diff.Days > 0 && diff.Days < 30)
                    {
                        FormatLicenseInformationExpiresWarningControl(e);
                    }
                    break;

                case DeviceInformationEventTag.InitExpired:

                    if (isForceUpdateRecommended)
                    {
                        FormatSoftwareUpdateAvailableControl(latestSoftwareVersion);
                    }

                    EnableEEPROMUpdateButton();
                    FormatLicenseInformationExpiredControl(e);
                    break;

                // Unlicensed and Deinit share the same handling: optional update highlight and an
                // empty device-information label, overwriting what FormatDeviceInformationControl
                // wrote.
                case DeviceInformationEventTag.InitUnlicensed:
                case DeviceInformationEventTag.Deinit:

                    if (isForceUpdateRecommended)
                    {
                        FormatSoftwareUpdateAvailableControl(latestSoftwareVersion);
                    }

                    lbl_DeviceInformation.Content = string.Empty;
                    break;

                case DeviceInformationEventTag.InitLimitedBandwidth:

                    if (isForceUpdateRecommended)
                    {
                        FormatSoftwareUpdateAvailableControl(latestSoftwareVersion);
                    }

                    lbl_DeviceInformation.Content = string.Empty;
                    break;

                // Uses the red server-outdated style whether or not an update was flagged; without
                // an earlier update event the version shown is Constants.NotAvailable.
                case DeviceInformationEventTag.InitServerOutdated:
                    FormatServerOutdatedControl(latestSoftwareVersion);
                    lbl_DeviceInformation.Content = string.Empty;
                    break;

                // An unknown tag is reported through the error event instead of thrown, so the
                // neutral content set above stays on screen.
                default:
                    ExceptionEventArgs args = new ExceptionEventArgs
                    {
                        Exc = new Exception(Constants.UnknownDeviceInformationTag + e.Tag.ToString()),
                        Method = HelperFunctions.GetMethodName()
                    };
                    ExceptionNotification(args);
                    break;
            }
        }

        /// <summary>
        /// Builds the device text from two optional parts: the product block only when ProductType
        /// is not the NotAvailable marker, and the sampling-rate line only when the list is
        /// non-empty; with neither, the label becomes empty.
        /// </summary>
        void FormatDeviceInformationControl(DeviceInformationEventArgs e)
        {
            string deviceInformation = string.Empty;
            if (e.ProductType != Constants.NotAvailable)
            {
                // Environment.NewLine is passed as format argument 0, so the format string can
                // place line breaks where it needs them.
                deviceInformation += string.Format(Constants.DeviceInformation, Environment.NewLine, e.ProductType, e.ProductClass, e.SerialNumber, e.CustomerName);
            }

            if (e.SamplingRateList.Count > 0)
            {
                // Joins the rates with CommaToken without a trailing separator; for [100, 200,
                // 300] the loop appends CommaToken+"200" and CommaToken+"300" after "100".
                string formattedRates = e.SamplingRateList[0].ToString();
                for (int i = 1; i < e.SamplingRateList.Count; ++i)
                {
                    formattedRates += Constants.CommaToken + e.SamplingRateList[i].ToString();
                }
                deviceInformation += string.Format(Constants.AvailableSamplingRates, formattedRates);
            }

            lbl_DeviceInformation.Content = deviceInformation;
        }


        /// <summary>
        /// Neutral software state: white, hidden indicator and button, no tooltip, cursor or click
        /// handler. Hidden keeps the controls' layout space, so the panel does not shift when they
        /// reappear.
        /// </summary>
        void FormatSoftwareVersionControl(DeviceInformationEventArgs e)
        {
            lbl_SoftwareVersion.Foreground = whiteBrush;
            lbl_SoftwareVersionContent.Foreground = whiteBrush;
            lbl_SoftwareUpdate.Foreground = whiteBrush;

            lbl_SoftwareVersion.Visibility = Visibility.Hidden;
            lbl_SoftwareUpdate.Visibility = Visibility.Hidden;

            string toolTip = null;
            sp_SoftwareVersion.ToolTip = toolTip;
            sp_SoftwareVersion.Cursor = null;
            // Removing a handler that is not attached does nothing, so this is valid on the first
            // call.
            sp_SoftwareVersion.MouseLeftButtonDown -= softwareIndicatorClickHandler;

            lbl_SoftwareUpdate.Content = null;
            btn_SoftwareUpdate.Visibility = Visibility.Hidden;
            btn_SoftwareUpdate.ToolTip = toolTip;
        }


        void FormatSoftwareUpdateAvailableControl(string latestVersion)
        {
            lbl_SoftwareVersion.Foreground = greenBrush;
            lbl_SoftwareVersionContent.Foreground = greenBrush;
            lbl_SoftwareUpdate.Foreground = greenBrush;

            lbl_SoftwareVersion.Visibility = Visibility.Visible;
            lbl_SoftwareUpdate.Visibility = Visibility.Visible;

            // A null version shows the NotAvailable text in the tooltip and the
            // open-download-website text in the label, instead of a version number.
            string version = latestVersion == null ? Constants.NotAvailable : Constants.VersionPrefix + latestVersion;
            string toolTip = Constants.SoftwareUpdateAvailable + version;

            sp_SoftwareVersion.ToolTip = toolTip;
            sp_SoftwareVersion.Cursor = Cursors.Hand;
            // Detach before attaching so repeated calls, from each device event and each update
            // event, leave exactly one click subscription.
            sp_SoftwareVersion.MouseLeftButtonDown -= softwareIndicatorClickHandler;
            sp_SoftwareVersion.MouseLeftButtonDown += softwareIndicatorClickHandler;

            string content = latestVersion == null ? Constants.OpenDownloadWebsite : Constants.SoftwareUpdateInstalled + latestVersion + Constants.ClickToOpenWebsite;
            lbl_SoftwareUpdate.Content = content;

            btn_SoftwareUpdate.Visibility = Visibility.Visible;
            btn_SoftwareUpdate.ToolTip = toolTip;
        }


        /// <summary>
        /// Red variant of the software indicator used for the InitServerOutdated tag;
        /// FormatSoftwareVersionControl runs before it in the same event and has already removed
        /// the click handler.
        /// </summary>
        void FormatServerOutdatedControl(string latestVersion)
        {
            lbl_SoftwareVersion.Foreground = redBrush;
            lbl_SoftwareVersionContent.Foreground = redBrush;
            lbl_SoftwareUpdate.Foreground = redBrush;

            lbl_SoftwareVersion.Visibility = Visibility.Visible;
            lbl_SoftwareUpdate.Visibility = Visibility.Visible;

            // The undefined-version sentinel is shown as the Unknown text; any other value is
            // shown as it is.
            string version = latestVersion == Constants.LatestServerSoftwareVersionUndefined ? Constants.Unknown : latestVersion;
            string latestVersionText = string.Format(Constants.LatestServerSoftwareVersion + version);
            sp_SoftwareVersion.ToolTip = latestVersionText;
            sp_SoftwareVersion.Cursor = Cursors.Hand;
            sp_SoftwareVersion.MouseLeftButtonDown += softwareIndicatorClickHandler;

            string currentVersion = Constants.SoftwareUpdateInstalled + version + Constants.ClickToOpenWebsite;
            lbl_SoftwareUpdate.Content = currentVersion;

            btn_SoftwareUpdate.Visibility = Visibility.Visible;
            btn_SoftwareUpdate.ToolTip = latestVersionText;
        }


        /// <summary>
        /// Neutral license state: white and hidden. Content and the remaining-days text are still
        /// filled in, so the labels hold current values even while hidden.
        /// </summary>
        void FormatLicenseInformationControl(DeviceInformationEventArgs e)
        {
            lbl_Valid_Until.Foreground = whiteBrush;
            lbl_Valid_Until_Value.Foreground = whiteBrush;
            lb_UpdateRecommended.Foreground = whiteBrush;

            lbl_Valid_Until.Visibility = Visibility.Hidden;
            lbl_Valid_Until_Value.Visibility = Visibility.Hidden;
            lb_UpdateRecommended.Visibility = Visibility.Hidden;

            TimeSpan remaining = e.ValidUntil - DateTime.Now;

            // A ValidUntil year of 2019 or earlier is displayed as the ValidUntilUnknown text
            // instead of a formatted date.
            string until = e.ValidUntil.Year > 2019 ? e.ValidUntil.ToString(Constants.SamplingRateTimeFormat) : Constants.ValidUntilUnknown;
            string validUntil = Constants.CustomerValidUntil + until;
            string untilDays = string.Format(Constants.RemainingDaysWarning, remaining.Days);
            string toolTip = null;
            sp_License.ToolTip = toolTip;
            lbl_Valid_Until_Value.Content = validUntil;
            lb_UpdateRecommended.Content = untilDays;

        }

        /// <summary>
        /// Green warning variant used when 1 to 29 whole days remain; the tooltip stacks the expiry
        /// date, the remaining-days info and the long warning on separate lines.
        /// </summary>
        void FormatLicenseInformationExpiresWarningControl(DeviceInformationEventArgs e)
        {
            lbl_Valid_Until.Foreground = greenBrush;
            lbl_Valid_Until_Value.Foreground = greenBrush;
            lb_UpdateRecommended.Foreground = greenBrush;

            lbl_Valid_Until.Visibility = Visibility.Visible;
            lbl_Valid_Until_Value.Visibility = Visibility.Visible;
            lb_UpdateRecommended.Visibility = Visibility.Visible;

            TimeSpan diff = e.ValidUntil - DateTime.Now;

            string until = e.ValidUntil.Year > 2019 ? e.ValidUntil.ToString(Constants.SamplingRateTimeFormat) : Constants.ValidUntilUnknown;
            string validUntil = Constants.CustomerValidUntil + until;
            string longUpdateMessage = Constants.LicenseExpiresWarningLong;
            string untilDays = string.Format(Constants.RemainingDaysInfo, diff.Days);
            string toolTip = validUntil + Environment.NewLine + untilDays + Environment.NewLine + longUpdateMessage;
            sp_License.ToolTip = toolTip;
            lbl_Valid_Until_Value.Content = validUntil;
            string removalTime = string.Format(Constants.RemainingDaysWarning, diff.Days);
            lb_UpdateRecommended.Content = removalTime;
        }

        /// <summary>
        /// Red variant for the InitExpired tag; the label shows a fixed expired message and the day
        /// count appears only in the tooltip.
        /// </summary>
        void FormatLicenseInformationExpiredControl(DeviceInformationEventArgs e)
        {
            lbl_Valid_Until.Foreground = redBrush;
            lbl_Valid_Until_Value.Foreground = redBrush;
            lb_UpdateRecommended.Foreground = redBrush;

            lbl_Valid_Until.Visibility = Visibility.Visible;
            lbl_Valid_Until_Value.Visibility = Visibility.Visible;
            lb_UpdateRecommended.Visibility = Visibility.Visible;

            TimeSpan diff = e.ValidUntil - DateTime.Now;

            string until = e.ValidUntil.Year > 2019 ? e.ValidUntil.ToString(Constants.SamplingRateTimeFormat) : Constants.ValidUntilUnknown;
            string validUntil = Constants.CustomerValidUntil + until;
            string longUpdateMessage = Constants.LicenseExpiresWarningLong;
            // ValidUntil is in the past, so Days is zero or negative; 2.5 days ago gives Days -2,
            // shown as 3, and 3 hours ago gives Days 0, shown as 1.
            string untilDays = string.Format(Constants.RemainingExpiredDaysWarning, Math.Abs(diff.Days) + 1);
            string toolTip = validUntil + Environment.NewLine + untilDays + Environment.NewLine + longUpdateMessage;
            sp_License.ToolTip = toolTip;
            lbl_Valid_Until_Value.Content = validUntil;
            string removalTime = Constants.LicenseExpiredWarning;
            lb_UpdateRecommended.Content = removalTime;
        }

        /// <summary>
        /// Both the device-information path and PerformTrackingStateChange set this button's
        /// visibility, so whichever event runs last decides it.
        /// </summary>
        void DisableEEPROMUpdateButton()
        {
            btn_EEPROMUpdate.Visibility = Visibility.Hidden;
        }

        void EnableEEPROMUpdateButton()
        {
            btn_EEPROMUpdate.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The driver line becomes visible only when both firmware version parts are nonzero;
        /// otherwise it stays hidden with the NotAvailable text.
        /// </summary>
        void FormatDriverInformation(DeviceInformationEventArgs e)
        {
            lbl_Driver_Version.Foreground = whiteBrush;
            lbl_Driver_Version.Visibility = Visibility.Hidden;
            lbl_Driver_Version.ToolTip = null;

            string value = Constants.NotAvailable;
            // Both parts must be nonzero, so a version with either part zero, such as 2.0, is
            // treated as not available.
            if (e.FirmwareMajorVersion != 0 && e.FirmwareMinorVersion != 0)
            {
                value = string.Format(Constants.FirmwareVersion, e.DriverMajorVersion, e.DriverMinorVersion);
                lbl_Driver_Version.Visibility = Visibility.Visible;
            }
            lbl_Driver_Version.Content = Constants.DriverVersion + value;
        }


        /// <summary>
        /// Neutral firmware state; it also removes the click handler, which lets
        /// FormatFirmwareUpdateAvailableControl attach it with a plain += within one device event.
        /// </summary>
        void FormatFirmwareInformation(DeviceInformationEventArgs e)
        {
            lbl_Firmware_Version.Foreground = whiteBrush;
            lbl_Firmware_Version_Value.Foreground = whiteBrush;
            lbl_UpdateAvailable.Foreground = whiteBrush;

            lbl_Firmware_Version.Visibility = Visibility.Hidden;
            lbl_Firmware_Version_Value.Visibility = Visibility.Hidden;
            lbl_UpdateAvailable.Visibility = Visibility.Hidden;

            // The whole firmware panel stays hidden unless a valid version is present below.
            sp_Firmware.Visibility = Visibility.Hidden;

            string toolTip = null;
            sp_Firmware.ToolTip = toolTip;
            sp_Firmware.Cursor = null;
            sp_Firmware.MouseLeftButtonDown -= firmwareIndicatorClickHandler;

            lbl_UpdateAvailable.Content = null;
            btn_FirmwareUpdate.Visibility = Visibility.Hidden;
            btn_FirmwareUpdate.ToolTip = toolTip;

            string value = Constants.NotAvailable;
            if (e.FirmwareMajorVersion != 0 && e.FirmwareMinorVersion != 0)
            {
                value = string.Format(Constants.FirmwareVersion, e.FirmwareMajorVersion, e.FirmwareMinorVersion);
                lbl_Firmware_Version_Value.Visibility = Visibility.Visible;
                sp_Firmware.Visibility = Visibility.Visible;
            }
            lbl_Firmware_Version_Value.Content = Constants.FirmwareVersionFormat + value;
        }

        /// <summary>
        /// Red update state; it does not change the value label's visibility, which
        /// FormatFirmwareInformation has already set from the current firmware version.
        /// </summary>
        void FormatFirmwareUpdateAvailableControl(string version)
        {
            lbl_Firmware_Version.Foreground = redBrush;
            lbl_Firmware_Version_Value.Foreground = redBrush;
            lbl_UpdateAvailable.Foreground = redBrush;

            lbl_Firmware_Version.Visibility = Visibility.Visible;
            lbl_UpdateAvailable.Visibility = Visibility.Visible;

            // string.Format receives one already-joined string with no arguments, so the text is
            // used as built.
            string toolTip = string.Format(Constants.FirmwareUpdateAvailable + version + Constants.UpdateAvailableSuffix + Environment.NewLine + Constants.ClickToOpenUpdate);
            sp_Firmware.ToolTip = toolTip;
            sp_Firmware.Cursor = Cursors.Hand;
            sp_Firmware.MouseLeftButtonDown += firmwareIndicatorClickHandler;
            lbl_UpdateAvailable.Content = Constants.FirmwareUpdateAvaialable + version + Constants.ClickToOpenWebsite;

            btn_FirmwareUpdate.Visibility = Visibility.Visible;
            btn_FirmwareUpdate.ToolTip = toolTip;
        }


        void OnSoftwareUpdateAvailable(object sender, SoftwareUpdateEventArgs e)
        {
            ProcessSoftwareUpdateAvailable(e);
        }

        /// <summary>
        /// Same marshalling pattern as ProcessDeviceInformationChange: run directly on the UI
        /// thread, otherwise queue without waiting.
        /// </summary>
        void ProcessSoftwareUpdateAvailable(SoftwareUpdateEventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateDelegate(() => PerformSoftwareUpdateAvailable(e)));
                }
                else
                {
                    PerformSoftwareUpdateAvailable(e);
                }
            }
            catch (Exception exc)
            {
                ExceptionNotification(exc);
            }
        }

        /// <summary>
        /// Storing the flag and version first lets later device-information events reapply the same
        /// green state after their reset step.
        /// </summary>
        void PerformSoftwareUpdateAvailable(SoftwareUpdateEventArgs e)
        {
            isForceUpdateRecommended = true;
            latestSoftwareVersion = e.latestVersion;
            FormatSoftwareUpdateAvailableControl(latestSoftwareVersion);
        }

        void OnTrackingStateChangeDetected(object sender, TrackingStateEventArgs e)
        {
            ProcessTrackingStateChange(e);
        }

        void ProcessTrackingStateChange(TrackingStateEventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateDelegate(() => PerformTrackingStateChange(e)));
                }
                else
                {
                    PerformTrackingStateChange(e);
                }
            }
            catch (Exception exc)
            {
                ExceptionNotification(exc);
            }
        }

        /// <summary>
        /// A negative tracking mode enables factory reset and shows the EEPROM button with sampling
        /// tooltips; any other mode disables reset and hides the button with the firmware-speed
        /// tooltip.
        /// </summary>
        void PerformTrackingStateChange(TrackingStateEventArgs e)
        {
            if (e.Info.mode < 0)
            {
                btn_FactoryReset.IsEnabled = true;
                btn_FactoryReset.ToolTip = Constants.RestoreDefaultSamplingSettings;
                btn_EEPROMUpdate.ToolTip = Constants.SetFirmwareSamplingSettings;
                btn_EEPROMUpdate.Visibility = Visibility.Visible;
            }
            else
            {
                btn_FactoryReset.IsEnabled = false;
                btn_FactoryReset.ToolTip = Constants.FirmwareSpeedToolTip;
                btn_EEPROMUpdate.ToolTip = Constants.FirmwareSpeedToolTip;
                btn_EEPROMUpdate.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Fills ClipboardInfo with the current label contents, with Environment.NewLine as
        /// argument 0. Any other line-break text replaces every newline, including those inside the
        /// label contents themselves.
        /// </summary>
        string GetToClipboardInfo(string lineBreak)
        {
            string clipboardInfo = string.Format(Constants.ClipboardInfo, Environment.NewLine, lb_Information.Content, lbl_SoftwareVersionContent.Content, lbl_Copyright.Content, lbl_DeviceInformation.Content, lbl_Valid_Until_Value.Content);
            if(lineBreak != Environment.NewLine)
            {
                clipboardInfo = clipboardInfo.Replace(Environment.NewLine, lineBreak);
            }
            return clipboardInfo;
        }

        /// <summary>
        /// Converts the window's physical pixel bounds to device-independent units; at 144 DPI the
        /// factor is 1.5, so a rect at left 300 and 1200 pixels wide becomes X 200 and width 800.
        /// </summary>
        public static Rect GetWindowPosition(Window window)
        {
            // receive window handle
            IntPtr hwnd = new WindowInteropHelper(window).Handle;

            RECT rect;
            // The Boolean result is not read; rect is used as filled.
            GetWindowRect(hwnd, out rect);

            // load scaling factor
            uint dpi = GetDpiForWindow(hwnd);
            float dpiScaleFactor = (float)dpi / 96;

            // calculate corrected scales
            Rect correctedRect = new Rect
            {
                X = (double)rect.Left / (double)dpiScaleFactor,
                Y = (double)rect.Top / (double)dpiScaleFactor,
                Width = (double)(rect.Right - rect.Left) / (double)dpiScaleFactor,
                Height = (double)(rect.Bottom - rect.Top) / (double)dpiScaleFactor
            };

            return correctedRect;
        }

        void OnFirmwareUpdateClick(object sender, RoutedEventArgs e)
        {
            ShowFirmwareOperationWindow();
        }

        /// <summary>
        /// Static so the firmwareIndicatorClickHandler field initializer can refer to it.
        /// </summary>
        static void ShowFirmwareOperationWindow()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            Rect size = GetWindowPosition(mainWindow);

            UpdateFirmwareWindow newUpdateFirmwareWindow = new UpdateFirmwareWindow();
            newUpdateFirmwareWindow.Owner = mainWindow;
            newUpdateFirmwareWindow.WindowStartupLocation = WindowStartupLocation.Manual;

            // Calculate position of window centered in mainWindow
            newUpdateFirmwareWindow.Left = size.Left + (size.Width - newUpdateFirmwareWindow.Width) / 2.0;
            // Centers the child on the owner: owner at Left 200 and Width 800 with a 400-wide
            // child gives 200 + (800 - 400) / 2 = 400.
            newUpdateFirmwareWindow.Top = size.Top + (size.Height - newUpdateFirmwareWindow.Height) / 2.0;

            // ShowDialog blocks until the window closes and keeps the owner disabled meanwhile.
            newUpdateFirmwareWindow.ShowDialog();
        }

        void OnSupportMailClick(object sender, RoutedEventArgs e)
        {
            // The panel text is built with SupportMailLineBreak instead of Environment.NewLine,
            // and the same break text is passed to the mail body format as argument 0.
            string mailBody = string.Format(Constants.SupportMailBody, Constants.SupportMailLineBreak, GetToClipboardInfo(Constants.SupportMailLineBreak));
            // SupportMailTo receives the current time formatted with SupportMailDateFormat as
            // argument 0 and the body as argument 1, and the result is handed to Process.Start.
            string mailTo = string.Format(Constants.SupportMailTo, DateTime.Now.ToString(Constants.SupportMailDateFormat), mailBody);
            Process.Start(mailTo);
        }

        /// <summary>
        /// Refreshes the three basic labels from SystemContainer each time the control loads,
        /// independent of device events.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            lb_Information.Content = SystemContainer.Instance.GetSystemInfo();
            lbl_SoftwareVersionContent.Content = SystemContainer.Instance.GetSoftwareVersionInfo();
            lbl_Copyright.Content = SystemContainer.Instance.GetCopyrightInfo();

            List<TalnoLia.API.ELRuntimeAPIDataStructures.UnlockedFeature> features = SystemContainer.Instance.GetUnlockedFeatures();
            // All features drive the same checkbox, so with several entries the enabled value of
            // the last one is the one left showing.
            foreach (TalnoLia.API.ELRuntimeAPIDataStructures.UnlockedFeature feature in features)
            {
                sp_UnlockedFeatures.Visibility = Visibility.Visible;
                // The checkbox state is set while the handlers are detached, so the initial value
                // does not call SetFeatureEnabled, and each stays attached once. With an empty list
                // the panel stays collapsed and no handler is attached.
                cb_AllCalibrations.Checked -= new RoutedEventHandler(OnCheckChanged);
                cb_AllCalibrations.Unchecked -= new RoutedEventHandler(OnCheckChanged);
                cb_AllCalibrations.IsChecked = feature.enabled;
                cb_AllCalibrations.Checked += new RoutedEventHandler(OnCheckChanged);
                cb_AllCalibrations.Unchecked += new RoutedEventHandler(OnCheckChanged);
            }
        }

        void OnFactoryResetClick(object sender, RoutedEventArgs e)
        {
            SystemContainer.Instance.ResetSettings();
        }

        void OnSWUpdateClick(object sender, RoutedEventArgs e)
        {
            ShowSWOperationWindow();
        }

        /// <summary>
        /// Static so the softwareIndicatorClickHandler field initializer can refer to it;
        /// positioning matches the firmware window.
        /// </summary>
        static void ShowSWOperationWindow()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            Rect size = GetWindowPosition(mainWindow);

            UpdateSoftwareWindow newUpdateRecommendedWindow = new UpdateSoftwareWindow();
            newUpdateRecommendedWindow.Owner = mainWindow;
            newUpdateRecommendedWindow.WindowStartupLocation = WindowStartupLocation.Manual;

            // Calculate position of window centered in mainWindow
            newUpdateRecommendedWindow.Left = size.Left + (size.Width - newUpdateRecommendedWindow.Width) / 2.0;
            newUpdateRecommendedWindow.Top = size.Top + (size.Height - newUpdateRecommendedWindow.Height) / 2.0;

            newUpdateRecommendedWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the EEPROM window modally, centered on the main window by the same arithmetic as
        /// the other update windows.
        /// </summary>
        void OnEEPROMUpdateClick(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            Rect size = GetWindowPosition(mainWindow);

            UpdateEEPROMWindow newUpdateRecommendedWindow = new UpdateEEPROMWindow();
            newUpdateRecommendedWindow.Owner = mainWindow;
            newUpdateRecommendedWindow.WindowStartupLocation = WindowStartupLocation.Manual;

            // Calculate position of window centered in mainWindow
            newUpdateRecommendedWindow.Left = size.Left + (size.Width - newUpdateRecommendedWindow.Width) / 2.0;
            newUpdateRecommendedWindow.Top = size.Top + (size.Height - newUpdateRecommendedWindow.Height) / 2.0;

            newUpdateRecommendedWindow.ShowDialog();
        }

        void OnCheckChanged(object sender, RoutedEventArgs e)
        {
            // Every change of the one checkbox is sent as feature index 0, whichever feature set
            // its initial state.
            ELRuntimeApiHandler.Instance.SetFeatureEnabled(0, cb_AllCalibrations.IsChecked.Value);
        }

        void OpenStorageFolder(object sender, RoutedEventArgs e)
        {
            // Explorer is started only for an existing folder; otherwise the click does nothing.
            string folder = LocationKeys.CalibrationRecordingFeatureStorageLocation;
            if (Directory.Exists(folder))
            {
                Process.Start("explorer.exe", folder);
            }
        }

        /// <summary>
        /// Joins six label contents with newlines; unlike GetToClipboardInfo it also includes the
        /// firmware version line.
        /// </summary>
        private void OnCopyInformationClick(object sender, RoutedEventArgs e)
        {
            string clipboardInformation = lb_Information.Content.ToString();
            clipboardInformation += Environment.NewLine;
            clipboardInformation += lbl_SoftwareVersionContent.Content.ToString();
            clipboardInformation += Environment.NewLine;
            clipboardInformation += lbl_Firmware_Version_Value.Content.ToString();
            clipboardInformation += Environment.NewLine;
            clipboardInformation += lbl_Copyright.Content.ToString();
            clipboardInformation += Environment.NewLine;
            clipboardInformation += lbl_DeviceInformation.Content.ToString();
            clipboardInformation += Environment.NewLine;
            clipboardInformation += lbl_Valid_Until_Value.Content.ToString();
            Clipboard.SetText(clipboardInformation);
        }

        void OnExportClick(object sender, RoutedEventArgs e)
        {
            CopyToClipboard();
        }

        void CopyToClipboard()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            Rect size = GetWindowPosition(mainWindow);

            // The bitmap size is the main window's size in device-independent units at 96 DPI, so
            // an 800 by 600 window gives an 800 by 600 pixel image.
            var rTB = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            rTB.Render(mainWindow);

            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rTB));

            // Encodes the render to PNG in memory and decodes it back into a BitmapImage for the
            // clipboard.
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                BitmapImage customCursorImage = new BitmapImage();

                customCursorImage.BeginInit();
                customCursorImage.StreamSource = stream;
                // OnLoad reads the whole stream during EndInit, so the image stays valid after the
                // using block disposes the stream.
                customCursorImage.CacheOption = BitmapCacheOption.OnLoad;
                customCursorImage.EndInit();
                // Freezing makes the image immutable and no longer tied to the thread that created
                // it before it is handed to the clipboard.
                customCursorImage.Freeze();
                Clipboard.SetImage(customCursorImage);
            }
        }
    }
}
