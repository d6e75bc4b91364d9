namespace a
{
    /// <summary>
    /// Texts and keys of the caption and the calibration point controls.
    /// </summary>
    public static class es
    {
        public static string awf() { return "CaptionContent"; }
        public static string avp() { return " "; }
        public static string awv() { return " (firmware update available)"; }
        public static string aww() { return " (demo)"; }
        public static string arc() { return "No device"; }
        public static string awx() { return " (license expired)"; }
        public static string awy() { return " (unlicensed)"; }
        public static string awz() { return " (limited bandwidth)"; }
        public static string axa() { return " (server outdated)"; }
        public static string atm() { return "Unknown device information tag: "; }
        public static string awr() { return "CalibrationPointFailedAnimation"; }
        public static string awt() { return "CalibrationPointSuccessAnimation"; }
    }
}
