namespace TalnoLia.Helper
{
    public static class Strings
    {
        // Removed from a screen's device name (\\.\DISPLAY1) for the display list.
        public const string Display = @"\\.\DISPLAY";
        public const string exc_defaultSwitchCaseException = "Unhandled switch case: ";
        public const string regex_allow_integers_only = "^-?[0-9]*$";
        public const string res_ForegroundEnabledBrush = "ForegroundEnabledBrush";
        public const string res_ForegroundDisabledBrush = "ForegroundDisabledBrush";
        public const string txt_current_samplingrate = "Sampling rate used for tracking";
        public const string txt_display_preset = "Display used for calibration";
        public const string txt_locked_in_visualmode = "Locked while tracking is running";
        public const string txt_use_physical_settings = "Use the display's physical settings";
        // Placeholder in the height, distance and angle boxes until a device reports its values.
        public const string txtbx_Height_preset = "auto";
    }
}
