using System;
using System.Windows;
using TalnoLia.API;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;

namespace TalnoLia.WindowControls
{
    /// <summary>
    /// Interaction logic for UpdateEEPROMWindow.xaml. When confirmed, the runtime writes the
    /// current sampling settings to the tracker; its answer is shown and the dialog closes.
    /// </summary>
    public partial class UpdateEEPROMWindow : Window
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

        public UpdateEEPROMWindow()
        {
            InitializeComponent();

            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 0 is the runtime's success code; any other code is shown as the runtime gave it.
                int result = ELRuntimeApiHandler.Instance.WriteEEPROM();
                MessageBox.Show(this, result == 0 ? Properties.Resources.update_eepromDone : string.Format(Properties.Resources.update_failed, result), Title);
            }
            catch (Exception ec)
            {
                RaiseExceptionEvent(ec);
            }
            Close();
        }
    }
}
