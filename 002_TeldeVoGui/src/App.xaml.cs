/*
 * Decides at startup which of three paths the process takes: a console version check, a relaunch
 * from a copied snapshot of the install folder, or the normal window guarded by a named mutex.
 * OnStartup tries them in that order. The check ends the process with Environment.Exit, and a
 * relaunch or a refused second instance ends it with Shutdown. A relaunch copies the whole folder
 * of the running executable into a fixed temp subfolder and starts the copy with the same
 * arguments, so the copy then runs these steps itself. The mutex is held in a static field from
 * the single-instance check until OnExit releases it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using TeldeVo.Gui.Models;
using TeldeVo.Gui.Services;

namespace TeldeVo.Gui
{
    public partial class App : Application
    {
        /// <summary>
        /// Non-null only in the first instance, which keeps owning the named mutex for its whole
        /// lifetime; other launches close their handle at once, so the name is held by one process.
        /// </summary>
        private static Mutex _instanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // 1. Check for CLI Mode (--check)
            if (TryParseCheckMode(e.Args, out var targetApp))
            {
                // Check mode is handled before the relaunch step, so a console check never copies
                // files or starts a second process; Environment.Exit inside it ends the process,
                // so the Shutdown below is normally not reached.
                ExecuteCommandLineCheck(targetApp);
                Shutdown();
                return;
            }

            // When a copy was started, this process only exits; the copy gets the same arguments
            // and runs OnStartup itself, where this step returns false because it already runs
            // from the snapshot folder.
            if (RelaunchFromTempIfNeeded(e.Args))
            {
                Shutdown();
                return;
            }

            // 2. Check for Single Instance
            if (IsFirstInstance())
            {
                // No relaunch needed. Run normal WPF GUI.
                base.OnStartup(e);
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// ミューテックスによる多重起動（Single Instance）の検査
        /// </summary>
        private static bool IsFirstInstance()
        {
            try
            {
                // Initial ownership is granted only when the name is newly created; if another
                // process created it, createdNew is false and this handle owns nothing, so it is
                // closed and the launch is refused. Any exception while creating it is also
                // treated as not being the first instance.
                _instanceMutex = new Mutex(true, CheckModeArgs.InstanceMutexName, out bool createdNew);
                if (!createdNew)
                {
                    _instanceMutex.Close();
                    _instanceMutex = null;
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_instanceMutex != null)
            {
                // Only the first instance reaches this with a non-null field; releasing, disposing
                // and clearing it frees the name so a later launch can become the first instance.
                _instanceMutex.ReleaseMutex();
                _instanceMutex.Dispose();
                _instanceMutex = null;
            }
            base.OnExit(e);
        }

        /// <summary>
        /// アンインストーラ等による更新時のファイルロック（os error 32）を回避するため、
        /// インストール先を %TEMP% にスナップショットコピーしてから自身を再起動します。
        /// 再起動した場合は true を返します。
        /// </summary>
        public static bool RelaunchFromTempIfNeeded(string[] args)
        {
            string currentExe = Process.GetCurrentProcess().MainModule.FileName;
            string currentDir = Path.GetDirectoryName(currentExe);
            // The snapshot folder path is fixed, so every relaunch reuses and overwrites the same
            // folder.
            string tempDir = Path.Combine(Path.GetTempPath(), "TeldeVo_Snapshot");

            // すでに TEMP 上で実行されている場合はスキップ
            if (string.Equals(
                currentDir?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                tempDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
            {
                // Reached when the executable's folder equals the snapshot folder after trailing
                // separators are trimmed from both and case is ignored, so a trailing slash or
                // different casing still counts; a null folder never matches.
                return false;
            }

            // Any failure while probing, copying or starting the copy returns false, and startup
            // then continues in place from the installed folder.
            try
            {
                // A running instance, the snapshot copy among them, holds the mutex: its files are
                // left alone, and the single-instance check then ends this launch.
                if (Mutex.TryOpenExisting(CheckModeArgs.InstanceMutexName, out Mutex running))
                {
                    running.Dispose();
                    return false;
                }

                if (Directory.Exists(tempDir))
                {
                    // Clearing the old snapshot is best-effort; if files remain, the copy below
                    // overwrites them, and a file that cannot be overwritten throws into the outer
                    // catch.
                    try { Directory.Delete(tempDir, true); } catch { }
                }

                CopyDirectory(currentDir, tempDir);

                string tempExe = Path.Combine(tempDir, Path.GetFileName(currentExe));
                string arguments = BuildArguments(args);

                var startInfo = new ProcessStartInfo
                {
                    FileName = tempExe,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = false
                };
                // The copy is started without waiting for it; because this process has not created
                // the mutex yet, the copy can still become the first instance.
                Process.Start(startInfo);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Recursively mirrors sourceDir into destDir, creating folders and overwriting same-named
        /// files; files already in destDir that the source lacks are kept. Null or empty paths or a
        /// missing source return without copying anything.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destDir)
        {
            if (string.IsNullOrEmpty(sourceDir) || string.IsNullOrEmpty(destDir)) return;
            var src = new DirectoryInfo(sourceDir);
            if (!src.Exists) return;

            Directory.CreateDirectory(destDir);

            foreach (var file in src.GetFiles())
            {
                string targetFile = Path.Combine(destDir, file.Name);
                file.CopyTo(targetFile, true);
            }

            foreach (var subDir in src.GetDirectories())
            {
                string targetDir = Path.Combine(destDir, subDir.Name);
                CopyDirectory(subDir.FullName, targetDir);
            }
        }

        /// <summary>
        /// 起動引数配列を OS のコマンドラインに安全に連結する。
        /// </summary>
        private static string BuildArguments(string[] args)
        {
            // Turns the array back into one command line: an empty argument becomes a pair of
            // quote characters, one containing a space, tab or quote is wrapped in QuoteChar with
            // inner quotes replaced by EscapedQuoteSequence, and others pass unchanged, so a path
            // with a space stays a single argument.
            if (args == null || args.Length == 0) return string.Empty;
            var quoted = args.Select(a =>
            {
                if (string.IsNullOrEmpty(a)) return "\"\"";
                if (a.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0)
                {
                    return CheckModeArgs.QuoteChar + a.Replace(CheckModeArgs.QuoteChar, CheckModeArgs.EscapedQuoteSequence) + CheckModeArgs.QuoteChar;
                }
                return a;
            });
            return string.Join(CheckModeArgs.ArgumentSeparator, quoted);
        }

        /// <summary>
        /// 起動引数 (--check --app server) が指定されているか確認します。
        /// </summary>
        private bool TryParseCheckMode(string[] args, out TargetApp targetApp)
        {
            // This default is replaced only on success, so callers must ignore targetApp when
            // false is returned.
            targetApp = TargetApp.TalnoLia;
            bool isCheckMode = false;
            TargetApp? parsedApp = null;

            // Flags may come in any order and are compared case-insensitively; both the check flag
            // and a recognised app value must appear, otherwise the normal GUI path is taken.
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Equals(CheckModeArgs.CheckFlagShort, StringComparison.OrdinalIgnoreCase) ||
                    arg.Equals(CheckModeArgs.CheckFlagLong, StringComparison.OrdinalIgnoreCase))
                {
                    isCheckMode = true;
                }
                else if (arg.Equals(CheckModeArgs.AppFlagShort, StringComparison.OrdinalIgnoreCase) ||
                         arg.Equals(CheckModeArgs.AppFlagLong, StringComparison.OrdinalIgnoreCase))
                {
                    if (i + 1 < args.Length)
                    {
                        // Pre-incrementing consumes the value so it is not examined again as a
                        // flag; an unrecognised value keeps any earlier parsed app, a later
                        // recognised one replaces it, and an app flag given as the last argument
                        // is ignored.
                        string val = args[++i];
                        if (val.Equals(CheckModeArgs.AppValueServer, StringComparison.OrdinalIgnoreCase)) parsedApp = TargetApp.TalnoLia;
                        else if (val.Equals(CheckModeArgs.AppValueInsightlab, StringComparison.OrdinalIgnoreCase)) parsedApp = TargetApp.InsightLab;
                    }
                }
            }

            if (isCheckMode && parsedApp.HasValue)
            {
                targetApp = parsedApp.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// --check 時のロジック実行（最新バージョンチェック）
        /// </summary>
        private void ExecuteCommandLineCheck(TargetApp targetApp)
        {
            // Exit codes: 0 when the installed version is current or newer, 1 when a newer one is
            // published, 2 for missing metadata, no installed version, an unparsable version
            // string or any exception.
            int exitCode = 2;
            string errorMessage = null;

            try
            {
                // Waited on synchronously because the exit code depends on the fetched metadata.
                UpdateMetadata metadata = UpdaterService.FetchMetadataAsync(targetApp).GetAwaiter().GetResult();

                if (metadata == null || string.IsNullOrWhiteSpace(metadata.LatestVersion))
                {
                    errorMessage = "更新情報の取得に失敗しました。";
                    exitCode = 2;
                }
                else
                {
                    Version installedVersion = UpdaterService.GetInstalledVersion(targetApp);
                    if (installedVersion == null)
                    {
                        errorMessage = "インストール状態の取得に失敗しました。";
                        exitCode = 2;
                    }
                    else if (!Version.TryParse(metadata.LatestVersion, out Version latestVersion))
                    {
                        errorMessage = "バージョン文字列の解析に失敗しました。";
                        exitCode = 2;
                    }
                    else
                    {
                        // 新しいバージョンが存在する場合のみ 1
                        exitCode = latestVersion.CompareTo(installedVersion) > 0
                            ? 1
                            : 0;

                        // Version compares component by component as numbers, so latest 1.10.0
                        // against installed 1.9.0 gives 1, and equal versions give 0.
                        Console.WriteLine($"[INFO] Installed Version: {installedVersion}");
                        Console.WriteLine($"[INFO] Latest Version: {latestVersion}");
                        Console.WriteLine($"[INFO] Exit Code: {exitCode}");
                    }
                }
            }
            catch
            {
                errorMessage = "API通信エラー";
                exitCode = 2;
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                Console.WriteLine(Labels.CheckErrorPrefix + errorMessage);
            }

            // Flushed so buffered console lines are written before Environment.Exit ends the
            // process without returning to OnStartup.
            Console.Out.Flush();

            // 特殊なエラーコードで即時終了
            Environment.Exit(exitCode);
        }
    }
}
