using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TalnoLia.API;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;

namespace TalnoLia.WindowControls
{
    /// <summary>
    /// Interaction logic for CalibrationWindow.xaml. The window covers the calibration display
    /// while the runtime calibrates or validates, and draws the current target.
    /// </summary>
    public partial class CalibrationWindow : Window
    {
        #region events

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

        #endregion

        #region private properties

        /// <summary>
        /// Wraps the lambda for Dispatcher.BeginInvoke, which takes a Delegate.
        /// </summary>
        private delegate void CalibrationProcessDelegate();

        /// <summary>
        /// DPI scale of the calibration display at the last Start. The runtime's points are
        /// physical pixels, and dividing by this scale gives the window's units.
        /// </summary>
        private double scaling = 1;

        #endregion

        #region constructor

        public CalibrationWindow()
        {
            InitializeComponent();

            ExceptionDetected += LoggingContainer.Instance.ExceptionCallback;
            SystemContainer.Instance.CalibrationProcessChangeDetected += SystemContainer_CalibrationProcessChangeDetected;
        }

        #endregion

        #region private callbacks

        private void SystemContainer_CalibrationProcessChangeDetected(object sender, CalibrationProcessEventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    // Queued work runs later, outside this try, so an exception in
                    // UpdateCalibrationProcessUI is not reported from here.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new CalibrationProcessDelegate(() => UpdateCalibrationProcessUI(e)));
                }
                else
                {
                    UpdateCalibrationProcessUI(e);
                }
            }
            catch (Exception ec)
            {
                RaiseExceptionEvent(ec);
            }
        }

        private void UpdateCalibrationProcessUI(CalibrationProcessEventArgs e)
        {
            switch (e.State)
            {
                case ELRuntimeAPIDataStructures.CalibrationState.Start:
                    System.Drawing.Rectangle bounds = SystemContainer.Instance.GetCurrentRealDisplay().Bounds;
                    // Kept for the NextPoint events that follow. Before any Start it stays 1, so
                    // points are taken as device-independent units.
                    scaling = SystemContainer.Instance.GetCurrentRealDisplayDpi().DpiScale;
                    // Bounds are physical pixels. At scale 1.5, a display 2880 px wide at left
                    // 2880 gives a window 1920 wide at left 1920.
                    Left = bounds.Left / scaling;
                    Top = bounds.Top / scaling;
                    Width = bounds.Width / scaling;
                    Height = bounds.Height / scaling;

                    // The cast keeps only the low byte: 255 stays 255, but 300 would become 44.
                    byte grey = (byte)e.bgGreylevel;
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(grey, grey, grey));
                    // Hidden until the first NextPoint, so the previous run's target does not show
                    // at its old place.
                    calibrationPoint.Visibility = Visibility.Hidden;
                    Show();
                    Activate();
                    break;

                case ELRuntimeAPIDataStructures.CalibrationState.NextPoint:
                    // Centres the target on the point. With x 1000, scale 1.25 and width 20: 800 -
                    // 10 = 790.
                    Canvas.SetLeft(calibrationPoint, e.Point.x / scaling - calibrationPoint.Width / 2);
                    Canvas.SetTop(calibrationPoint, e.Point.y / scaling - calibrationPoint.Height / 2);
                    calibrationPoint.Visibility = Visibility.Visible;
                    break;

                case ELRuntimeAPIDataStructures.CalibrationState.Stop:
                case ELRuntimeAPIDataStructures.CalibrationState.Canceled:
                    // Hidden, not closed, so the same window serves the next calibration.
                    Hide();
                    break;

                default:
                    // An unknown state is logged and leaves the window as it is.
                    RaiseExceptionEvent(new Exception(Properties.Resources.exceptionCallbackTag + e.State.ToString()));
                    break;
            }
        }

        /// <summary>
        /// MainWindow keeps this window for every calibration, so a close request only hides it.
        /// </summary>
        private void CalibrationWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        #endregion
    }
}
