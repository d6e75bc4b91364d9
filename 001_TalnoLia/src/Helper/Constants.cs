namespace TalnoLia.Helper
{
    public static class Constants
    {
        #region logging

        // exceptionMethodPart1 + method + exceptionMethodPart2 + message
        public const string exceptionMethodPart1 = "Exception in ";
        public const string exceptionMethodPart2 = ": ";
        // function(parameter, parameter, ) (exception: message)
        public const string runtimeAPICallParameterPart1 = "(";
        public const string runtimeAPICallParameterPart2 = ", ";
        public const string runtimeAPICallParameterPart3 = ")";
        public const string runtimeAPICallExceptionPart1 = " (exception: ";

        #endregion

        #region information page

        public const string NotAvailable = "n/a";
        public const string Unknown = "unknown";
        public const string CommaToken = ", ";
        public const string UnknownDeviceInformationTag = "Unknown device information tag: ";

        // {0} line break, {1} product type, {2} product class, {3} serial number, {4} customer
        public const string DeviceInformation = "Device: {1} {2}{0}Serial number: {3}{0}Customer: {4}{0}";
        public const string AvailableSamplingRates = "Sampling rates (Hz): {0}";

        // {0} major, {1} minor
        public const string FirmwareVersion = "{0}.{1}";
        public const string FirmwareVersionFormat = "Firmware version: ";
        public const string DriverVersion = "Driver version: ";
        public const string FirmwareUpdateAvailable = "Firmware ";
        public const string UpdateAvailableSuffix = " is available.";
        public const string ClickToOpenUpdate = "Click to open the update.";
        public const string FirmwareUpdateAvaialable = "Firmware update ";
        public const string FirmwareUpdateInstalled = "Latest version ";
        public const string ClickToOpenWebsite = " - click for details";

        public const string VersionPrefix = "version ";
        public const string SoftwareUpdateAvailable = "A software update is available: ";
        public const string SoftwareUpdateInstalled = "Software update ";
        public const string OpenDownloadWebsite = "Open the download website";
        public const string LatestServerSoftwareVersion = "Latest server software version: ";
        // The latest version before the updater has reported one.
        public const string LatestServerSoftwareVersionUndefined = NotAvailable;

        public const string SamplingRateTimeFormat = "yyyy-MM-dd";
        public const string CustomerValidUntil = "Valid until: ";
        public const string ValidUntilUnknown = "unknown";
        // {0} days
        public const string RemainingDaysWarning = "{0} days left";
        public const string RemainingDaysInfo = "The license expires in {0} days.";
        public const string RemainingExpiredDaysWarning = "The license expired {0} days ago.";
        public const string LicenseExpiresWarningLong = "Please contact support to renew the license.";
        public const string LicenseExpiredWarning = "License expired";

        public const string RestoreDefaultSamplingSettings = "Restore the default settings";
        public const string SetFirmwareSamplingSettings = "Store the current sampling settings in the tracker";
        public const string FirmwareSpeedToolTip = "Not available while tracking is running";

        // {0} line break, then system, software version, copyright, device information, validity
        public const string ClipboardInfo = "{1}{0}{2}{0}{3}{0}{4}{0}{5}";
        public const string SupportMailLineBreak = "%0D%0A";
        // {0} line break, {1} information
        public const string SupportMailBody = "Please describe the problem here.{0}{0}{1}";
        // {0} date, {1} body
        public const string SupportMailTo = "mailto:support@example.com?subject=Support%20request%20{0}&body={1}";
        public const string SupportMailDateFormat = "yyyy-MM-dd HH:mm";

        #endregion
    }
}
