using System;
using System.Diagnostics;
using System.Windows;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;

namespace TalnoLia.WindowControls
{
    /// <summary>
    /// Interaction logic for UpdateSoftwareWindow.xaml. Shows the versions the last update check
    /// reported; when confirmed, the updater starts and the application shuts down.
    /// </summary>
    public partial class UpdateSoftwareWindow : Window
    {
        public event EventHandler<ExceptionEventArgs> ExceptionDetected;

        private void RaiseExceptionEvent(Exception e)
        {
            ExceptionEventArgs payload = new ExceptionEventArgs
            {
                Exc = e,
                Method = HelperFunctions.GetMethodName()
            };
            ExceptionDetected?.Invoke(this, payload);
        }

        public UpdateSoftwareWindow()
        {
            InitializeComponent();

            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;

            // Null until SoftwareUpdateAvailable has been raised.
            SoftwareUpdateEventArgs info = SystemContainer.Instance.GetSoftwareUpdateInfo();
            versionTextBlock.Text = string.Format(Properties.Resources.update_softwareVersions, Environment.NewLine,
                info?.installedVersion ?? Constants.NotAvailable, info?.latestVersion ?? Constants.NotAvailable);
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = SystemContainer.FindUpdaterInUninstall(),
                    UseShellExecute = false
                };

                // The application shuts down only after the updater has started. With no updater
                // found, Process.Start throws and the application keeps running.
                Process.Start(psi);
                Application.Current.Shutdown();
            }
            catch (Exception ec)
            {
                RaiseExceptionEvent(ec);
                Close();
            }
        }
    }
}
