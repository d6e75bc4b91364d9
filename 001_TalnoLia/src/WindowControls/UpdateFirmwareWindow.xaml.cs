using System;
using System.Windows;
using TalnoLia.API;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;

namespace TalnoLia.WindowControls
{
    /// <summary>
    /// Interaction logic for UpdateFirmwareWindow.xaml. When confirmed, the runtime updates the
    /// tracker's firmware; its answer is shown and the dialog closes.
    /// </summary>
    public partial class UpdateFirmwareWindow : Window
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

        public UpdateFirmwareWindow()
        {
            InitializeComponent();

            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 0 is the runtime's success code; any other code is shown as the runtime gave it.
                int result = ELRuntimeApiHandler.Instance.UpdateFirmware();
                MessageBox.Show(this, result == 0 ? Properties.Resources.update_firmwareDone : string.Format(Properties.Resources.update_failed, result), Title);
            }
            catch (Exception ec)
            {
                RaiseExceptionEvent(ec);
            }
            Close();
        }
    }
}
