using System;
using System.Windows.Controls;
using System.Windows.Threading;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;

namespace TalnoLia.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationSettingsUserControl.xaml. Lists the device's calibration
    /// methods and hands the user's choice to the system.
    /// </summary>
    public partial class CalibrationSettingsUserControl : UserControl
    {
        /// <summary>
        /// Raised through ExceptionCallback, so every exception this control catches reaches the
        /// logging container.
        /// </summary>
        private event EventHandler<ExceptionEventArgs> ExceptionEvent;
        private event EventHandler<CalibrationMethodEventArgs> CalibrationMethodNativeUserEvent;

        /// <summary>
        /// Wraps the lambda for Dispatcher.BeginInvoke, which takes a Delegate and not a lambda
        /// directly.
        /// </summary>
        private delegate void FuncArgIN();

        public CalibrationSettingsUserControl()
        {
            InitializeComponent();

            ExceptionEvent += LoggingContainer.Instance.ExceptionCallback;
            CalibrationMethodNativeUserEvent += SystemContainer.Instance.CalibrationMethodNativeUserEventCallback;

            SystemContainer.Instance.DeviceInformationChangeDetected += Instance_DeviceInformationChangeDetected;
            comboBoxCalibrationMethod.SelectionChangedSystemEvent += ComboBoxCalibrationMethod_SelectionChangedCallback;
        }

        private void ExceptionCallback(Exception exception)
        {
            ExceptionEventArgs exceptionEventArgs = new ExceptionEventArgs
            {
                Exc = exception,
                Method = HelperFunctions.GetMethodName()
            };
            ExceptionEvent?.Invoke(this, exceptionEventArgs);
        }

        private void RaiseCalibrationMethodNativeUserEvent(CalibrationMethodEventArgs calibrationMethodEventArgs)
        {
            CalibrationMethodNativeUserEvent?.Invoke(this, calibrationMethodEventArgs);
        }

        #region Instance_DeviceInformationChangeDetected

        /// <summary>
        /// Device information may arrive off the UI thread. BeginInvoke only queues the work, so an
        /// exception thrown while the list is refilled later is not caught by this try.
        /// </summary>
        private void Instance_DeviceInformationChangeDetected(object sender, DeviceInformationEventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new FuncArgIN(() =>
                        Instance_DeviceInformationChangeDetected_NoCrossThreadCall(e)));
                }
                else
                {
                    Instance_DeviceInformationChangeDetected_NoCrossThreadCall(e);
                }
            }
            catch (Exception ex)
            {
                ExceptionCallback(ex);
            }
        }

        private void Instance_DeviceInformationChangeDetected_NoCrossThreadCall(DeviceInformationEventArgs e)
        {
            // The handler is detached so that refilling the list is not reported as a user choice.
            comboBoxCalibrationMethod.SelectionChangedSystemEvent -= ComboBoxCalibrationMethod_SelectionChangedCallback;

            switch (e.Tag)
            {
                case DeviceInformationEventTag.InitUnlicensed:
                case DeviceInformationEventTag.Deinit:
                    // No device: the list stays empty and disabled.
                    comboBoxCalibrationMethod.ItemsSource = null;
                    comboBoxCalibrationMethod.IsEnabled = false;
                    break;
                default:
                    comboBoxCalibrationMethod.ItemsSource = e.CalibrationMethodList;
                    // Set while the handler is detached, so the index the device reports is not
                    // sent back as a user choice.
                    comboBoxCalibrationMethod.SelectedIndex = e.CalibrationMethodIndex;
                    comboBoxCalibrationMethod.IsEnabled = true;
                    break;
            }

            // Reattached after either branch, so later user choices are reported again.
            comboBoxCalibrationMethod.SelectionChangedSystemEvent += ComboBoxCalibrationMethod_SelectionChangedCallback;
        }

        #endregion

        private void ComboBoxCalibrationMethod_SelectionChangedCallback(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only an int item is forwarded. Clearing the list leaves SelectedItem null, and
                // that raises nothing.
                if (comboBoxCalibrationMethod.SelectedItem is int calibrationMethod)
                {
                    RaiseCalibrationMethodNativeUserEvent(new CalibrationMethodEventArgs { CalibrationMethod = calibrationMethod });
                }
            }
            catch (Exception ex)
            {
                ExceptionCallback(ex);
            }
        }
    }
}
