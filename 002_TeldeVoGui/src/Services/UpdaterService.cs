/*
 * Runs the update steps for each target application without UI state of its own.
 * FetchMetadataAsync reads JSON metadata from a fixed URL for each app. GetInstalledVersion reads
 * the installed version from HKLM uninstall entries, searching both the 64-bit and 32-bit views.
 * EnsureAppNotRunning keeps asking the user until the app's process has exited or they cancel.
 * DownloadInstallerAsync saves the installer to a temp file, and RunInstallerAndWait starts it
 * through the shell and checks its exit code. The download and install steps catch their own
 * errors, show a dialog and return null or false, while errors from the metadata fetch go back to
 * the caller.
 */
namespace TeldeVo.Gui.Services
{
    using TeldeVo.Gui.Models;
    using Localization;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Http;
    using System.Text.Json;
    using System.Threading.Tasks;
    using System.Windows;

    public static class UpdaterService
    {
        /// <summary>
        /// The map is filled once, when the class is first used. It covers both enum values, so the
        /// lookup in IsAppRunning fails only for a value cast from outside the enum.
        /// </summary>
        private static readonly Dictionary<TargetApp, string> ProcessNames = new()
        {
            { TargetApp.TalnoLia, StringTable.TalnoLiaProcessName() },
            { TargetApp.InsightLab,     StringTable.InsightLabName() }
        };

        // --------------------------------------------------
        // METADATA
        // --------------------------------------------------

        public static async Task<UpdateMetadata> FetchMetadataAsync(TargetApp app)
        {
            // Any TargetApp outside the two known values throws before any network call is made.
            string url = app switch
            {
                TargetApp.TalnoLia => StringTable.TalnoLiaMetadataUrlKey(),
                TargetApp.InsightLab => StringTable.InsightLabMetadataUrlKey(),
                _ => throw new ArgumentOutOfRangeException(StringTable.UnknownAppArgumentName(), app, null)
            };

            using HttpClient httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(10)
            };

            // GetStringAsync throws HttpRequestException on a non-success status, and
            // TaskCanceledException after the 10-second timeout. Both go up to the caller.
            // ConfigureAwait(false) means the deserializing can run off the UI thread.
            string json = await httpClient.GetStringAsync(url).ConfigureAwait(false);

            // Case-insensitive matching lets a JSON key such as latestVersion or LATESTVERSION
            // fill LatestVersion. A JSON body of null gives a null result.
            return JsonSerializer.Deserialize<UpdateMetadata>(
                json,
                new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                }
            );
        }

        // --------------------------------------------------
        // VERSION
        // --------------------------------------------------
        public static Version GetInstalledVersion(TargetApp app)
        {
            string displayName = app switch
            {
                TargetApp.TalnoLia => StringTable.TalnoLiaName(),
                TargetApp.InsightLab => StringTable.InsightLabName(),
                _ => throw new ArgumentOutOfRangeException(StringTable.UnknownAppArgumentName())
            };

            // An empty result and a missing result both give null here.
            string version = GetUninstallDisplayVersion(displayName);
            if (string.IsNullOrEmpty(version))
                return null;

            // Version.TryParse needs two to four numeric parts. For example, "1.2.3" parses, but
            // "1" or "1.2-beta" gives null.
            return Version.TryParse(version, out Version v) ? v : null;
        }

        // Cherche la version dans toutes les vues (64/32 bits) et sous-clés Uninstall.
        // Retourne la première version non vide trouvée ou null si aucune.
        private static string GetUninstallDisplayVersion(string displayName)
        {
            string uninstallPath = StringTable.UninstallKeyPath();
            // The 64-bit view is searched first, so if both views have a match, the 64-bit entry
            // wins.
            RegistryView[] views = new[] { RegistryView.Registry64, RegistryView.Registry32 };

            foreach (RegistryView view in views)
            {
                // An exception in one view is swallowed, so the other view is still searched.
                try
                {
                    using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                    using RegistryKey uninstallKey = baseKey.OpenSubKey(uninstallPath);
                    if (uninstallKey == null) continue;

                    foreach (string subName in uninstallKey.GetSubKeyNames())
                    {
                        using RegistryKey subKey = uninstallKey.OpenSubKey(subName);
                        // OpenSubKey returns null when the key can't be opened. Such entries are
                        // skipped and not treated as errors.
                        if (subKey == null) continue;

                        object o = subKey.GetValue(StringTable.DisplayNameValueName());
                        if (o == null) continue;

                        // A DisplayName stored as a non-string type, such as a DWORD, becomes null
                        // here and is skipped.
                        string dn = o as string;
                        if (string.IsNullOrEmpty(dn)) continue;

                        // This needs the whole name to match, ignoring case. A name that only
                        // starts with the display name does not match.
                        if (string.Equals(dn, displayName, StringComparison.OrdinalIgnoreCase))
                        {
                            // A matching entry whose value is missing or empty does not end the
                            // search. The loop goes on to later subkeys and the other view.
                            object vObj = subKey.GetValue(StringTable.InstallLocationValueName());
                            if (vObj != null)
                            {
                                string version = vObj as string;
                                if (!string.IsNullOrEmpty(version))
                                {
                                    return version;
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        // --------------------------------------------------
        // PROCESS CHECK
        // --------------------------------------------------

        private static bool IsAppRunning(TargetApp app)
        {
            // Without a process name there is nothing to check, so the app is reported as not
            // running.
            if (!ProcessNames.TryGetValue(app, out var name))
                return false;

            try
            {
                Process[] processes =
                    Process.GetProcessesByName(name);

                // A name with no matching process gives an empty array, so false means no process
                // was found.
                return processes.Length > 0;
            }
            catch
            {
                // If the lookup fails, false is returned, so EnsureAppNotRunning lets the update
                // go ahead rather than blocking.
                return false;
            }
        }

        public static bool EnsureAppNotRunning(Window owner, TargetApp app)
        {
            // The process is checked again after every OK. The dialog keeps coming back until the
            // process is gone or the user cancels.
            while (IsAppRunning(app))
            {
                // The enum value is formatted by its member name, for example TalnoLia.
                MessageBoxResult result = MessageBox.Show(
                    owner,
                    string.Format(StringTable.AppRunningMessageFormat(), app) + StringTable.AppRunningMessageSuffix(),
                    StringTable.AppRunningCaption(),
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning
                );

                // With OKCancel, closing the dialog also returns Cancel, so that too stops the
                // wait.
                if (result == MessageBoxResult.Cancel)
                    return false;
            }

            return true;
        }

        // --------------------------------------------------
        // DOWNLOAD
        // --------------------------------------------------

        public static async Task<string> DownloadInstallerAsync(string downloadUrl)
        {
            try
            {
                using HttpClient httpClient = new()
                {
                    Timeout = TimeSpan.FromMinutes(5)
                };

                using HttpResponseMessage response = await httpClient.GetAsync(downloadUrl);
                // A non-success status throws here and reaches the catch, so no empty file is ever
                // returned.
                response.EnsureSuccessStatusCode();

                // The GUID keeps names unique across runs. The extension is taken from the URL, so
                // for a URL ending in setup.msi the file ends in .msi and the shell later opens it
                // as that type.
                string tmp = Path.Combine(Path.GetTempPath(), StringTable.InstallerFilePrefix() + Guid.NewGuid().ToString(StringTable.GuidFormat()) + Path.GetExtension(downloadUrl));

                using FileStream fs = new(tmp, FileMode.Create, FileAccess.Write, FileShare.None);
                // These awaits keep the caller's context. When called from the UI thread, the rest
                // of this method, including the error dialog, runs back on that thread.
                await response.Content.CopyToAsync(fs);

                return tmp;
            }
            catch (Exception)
            {
                // Every failure gives the same dialog, with no detail about the cause. That
                // includes a bad URL, a network or status error, a timeout, and a file-system
                // error.
                ShowDownloadFailed();
                // Callers get null on failure, so they should check for it before calling
                // RunInstallerAndWait.
                return null;
            }

            // A method of its own, so compiling this one loads no WPF assembly until a download fails.
            static void ShowDownloadFailed()
            {
                MessageBox.Show(
                    StringTable.DownloadFailedMessage(),
                    StringTable.DownloadFailedCaption(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        // --------------------------------------------------
        // INSTALL
        // --------------------------------------------------

        public static bool RunInstallerAndWait(string installerPath)
        {
            try
            {
                // UseShellExecute lets the shell choose how to open the file from its extension,
                // so an installer that is not an .exe can still start.
                ProcessStartInfo psi = new(installerPath)
                {
                    UseShellExecute = true
                };

                using Process proc = Process.Start(psi);

                // Process.Start can return null when no new process is started. That counts as
                // failure, and no dialog is shown.
                if (proc is null)
                    return false;

                // This blocks the calling thread until the installer exits. On the UI thread, the
                // window stops responding for that whole time.
                proc.WaitForExit();

                // Only exit code 0 counts as success. Any other code returns false without showing
                // a dialog.
                return proc.ExitCode == 0;
            }
            catch (Exception)
            {
                // The dialog appears only when starting or waiting throws, for example when the
                // file is missing or the user refuses the launch.
                MessageBox.Show(
                    StringTable.InstallerFailedMessage(),
                    StringTable.InstallerFailedCaption(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );

                return false;
            }
        }
    }
}
