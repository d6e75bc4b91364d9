namespace TeldeVo.Gui
{
    /// <summary>
    /// 画面とチェックモードの表示文字列
    /// </summary>
    public static class Labels
    {
        public const string ServerDisplayName = "TalnoLia";
        public const string LabDisplayName = "InsightLab";
        public const string StatusChecking = "確認中...";
        public const string UnknownVersion = "不明";
        public const string NotInstalled = "未インストール";
        public const string StatusCheckFailed = "確認に失敗しました";
        public const string StatusUpdateAvailable = "更新があります";
        public const string StatusUpToDate = "最新です";
        public const string StatusParseFailed = "バージョンの解析に失敗しました";
        public const string MissingMetadata = "更新情報がありません。再確認してください。";
        public const string UpdateDialogTitle = "更新";
        public const string UpdateCancelled = "更新を中止しました。";
        public const string StatusDownloading = "ダウンロード中...";
        public const string StatusDownloadFailed = "ダウンロードに失敗しました";
        public const string StatusInstalling = "インストール中...";
        public const string StatusInstallCompleted = "インストールが完了しました";
        public const string StatusInstallFailed = "インストールに失敗しました";

        // Read by other programs from the check mode's stdout: keep it plain ASCII.
        public const string CheckErrorPrefix = "[ERROR] ";
    }
}
