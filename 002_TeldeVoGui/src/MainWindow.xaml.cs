/*
 * Shows one row per managed product and drives each row's check and update cycle through
 * UpdaterService. Rows are fixed at construction and bound through a DataContext set to the window
 * itself. A check reads the installed version first and fetches metadata only when one is found;
 * the metadata stays on the row and later supplies the download address. An update downloads the
 * installer, runs it off the UI thread, re-checks the row and finally deletes the downloaded file.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using TeldeVo.Gui.Models;
using TeldeVo.Gui.Services;

namespace TeldeVo.Gui
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 画面上にリストアップされる製品アップデート行のデータ集合体
        /// </summary>
        public ObservableCollection<AppRowModel> AppRows { get; } = new ObservableCollection<AppRowModel>();

        public MainWindow()
        {
            InitializeComponent();
            // Setting DataContext to the window lets bindings reach AppRows and each row by
            // property name.
            this.DataContext = this;

            // 管理対象製品を2つ登録
            AppRows.Add(new AppRowModel(TargetApp.TalnoLia, Labels.ServerDisplayName));
            AppRows.Add(new AppRowModel(TargetApp.InsightLab, Labels.LabDisplayName));
        }

        /// <summary>
        /// ウィンドウ表示時に最新情報のチェックを実行
        /// </summary>
        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            await CheckForUpdatesAsync();
        }

        /// <summary>
        /// 全行のステータス・バージョン情報を最新化
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            // Rows are checked one after another, each awaited before the next starts, so this
            // loop never runs two fetches at once.
            foreach (var row in AppRows)
            {
                await CheckSingleAppStatusAsync(row);
            }
        }

        private async Task CheckSingleAppStatusAsync(AppRowModel row)
        {
            // The row is reset first so stale values from an earlier check, including a true
            // CanUpdate, are not shown while this check runs.
            row.IsBusy = true;
            row.Status = Labels.StatusChecking;
            row.CanUpdate = false;
            row.LatestVersion = Labels.UnknownVersion;

            try
            {
                // 1. 現在のインストール状態を取得
                Version installedVersion = UpdaterService.GetInstalledVersion(row.App);
                // A null installed version is shown as not installed, and then no metadata is
                // fetched at all.
                row.InstalledVersion = installedVersion?.ToString() ?? Labels.NotInstalled;

                // 2. 最新情報を取得
                if (installedVersion != null)
                {
                    UpdateMetadata metadata = await UpdaterService.FetchMetadataAsync(row.App);
                    if (metadata == null || string.IsNullOrWhiteSpace(metadata.LatestVersion))
                    {
                        row.Status = Labels.StatusCheckFailed;
                        row.CanUpdate = false;
                    }
                    else
                    {
                        // Metadata is stored only when it carries a latest version; a failed fetch
                        // leaves the row's earlier Metadata in place for the update button.
                        row.Metadata = metadata;
                        row.LatestVersion = metadata.LatestVersion;

                        // バージョンの比較・ステータス決定
                        if (Version.TryParse(metadata.LatestVersion, out Version latestVersion))
                        {
                            Version installed = installedVersion ?? new Version(0, 0, 0, 0);
                            int comparison = latestVersion.CompareTo(installed);

                            if (comparison > 0)
                            {
                                row.Status = Labels.StatusUpdateAvailable;
                                row.CanUpdate = true;
                            }
                            else
                            {
                                row.Status = Labels.StatusUpToDate;
                                row.CanUpdate = false;
                            }
                        }
                        else
                        {
                            // CanUpdate stays false from the reset above, so an unparsable version
                            // never offers an update.
                            row.Status = Labels.StatusParseFailed;
                        }
                    }
                }
                else
                {
                    // With no installed product there is nothing to update, so the status shows
                    // the unknown-version label.
                    row.Status = Labels.UnknownVersion;
                    row.CanUpdate = false;
                }
            }
            catch (Exception)
            {
                // Any exception from either service call ends in the check-failed status, and
                // finally clears IsBusy on every path.
                row.Status = Labels.StatusCheckFailed;
                row.CanUpdate = false;
            }
            finally
            {
                row.IsBusy = false;
            }
        }

        /// <summary>
        /// アップデートボタン押下時のイベント
        /// </summary>
        private async void OnUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag carries its row, so one handler serves all rows; any other
            // sender is ignored.
            if (!(sender is System.Windows.Controls.Button btn) || !(btn.Tag is AppRowModel row)) return;

            // Relies on metadata from the most recent successful check; without a download address
            // nothing is started.
            if (row.Metadata == null || string.IsNullOrWhiteSpace(row.Metadata.DownloadUrl))
            {
                MessageBox.Show(this, Labels.MissingMetadata, Labels.UpdateDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // プロセス起動確認（製品が起動中であれば警告・強制終了確認）
            if (!UpdaterService.EnsureAppNotRunning(this, row.App))
            {
                MessageBox.Show(this, Labels.UpdateCancelled, Labels.UpdateDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            row.IsBusy = true;
            row.Status = Labels.StatusDownloading;
            row.CanUpdate = false;

            string downloadedFile = null;
            try
            {
                // インストーラをダウンロード
                downloadedFile = await UpdaterService.DownloadInstallerAsync(row.Metadata.DownloadUrl);
                if (downloadedFile == null)
                {
                    row.Status = Labels.StatusDownloadFailed;
                    return;
                }

                // インストーラを起動し、終了を待機
                row.Status = Labels.StatusInstalling;
                // The wait runs off the UI thread, so the window keeps drawing the status meanwhile.
                bool installSuccess = await Task.Run(() => UpdaterService.RunInstallerAndWait(downloadedFile));

                // This status shows only until the re-check below resets the row to checking and
                // sets a fresh status.
                row.Status = installSuccess ? Labels.StatusInstallCompleted : Labels.StatusInstallFailed;

                // インストール終了後、状態を再チェック
                await CheckSingleAppStatusAsync(row);
            }
            finally
            {
                // Runs on every exit from the try, including the early return; the installer is
                // deleted only when a path was returned, and a failed delete is ignored.
                row.IsBusy = false;
                // ダウンロードした一時インストーラファイルの掃除
                if (!string.IsNullOrEmpty(downloadedFile))
                {
                    try { File.Delete(downloadedFile); } catch { }
                }
            }
        }

        private async void OnRefreshButtonClick(object sender, RoutedEventArgs e)
        {
            await CheckForUpdatesAsync();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
