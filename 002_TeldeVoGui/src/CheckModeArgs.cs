namespace TeldeVo.Gui
{
    /// <summary>
    /// 起動引数 (--check --app server) と再起動時の引数連結に使う文字列
    /// </summary>
    public static class CheckModeArgs
    {
        public const string InstanceMutexName = "TeldeVo.Gui.SingleInstance";
        public const string CheckFlagShort = "-c";
        public const string CheckFlagLong = "--check";
        public const string AppFlagShort = "-a";
        public const string AppFlagLong = "--app";
        public const string AppValueServer = "server";
        public const string AppValueInsightlab = "insightlab";
        public const string QuoteChar = "\"";
        /// <summary>
        /// Backslash then quote: the form an embedded quote needs inside a quoted Windows
        /// command-line argument.
        /// </summary>
        public const string EscapedQuoteSequence = "\\\"";
        public const string ArgumentSeparator = " ";
    }
}
